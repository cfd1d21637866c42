// Stand-in for the Torritix agent host's plugin manager: hands out the plugins registered with it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Insights.Agent
{
	/// <summary>
	/// Hands out the plugins registered with it
	/// </summary>
	public class StandInPluginManager : IPluginManager
	{
		public List<object> Plugins { get; } = new List<object>();

		public Task<T> FindPluginByTypeAsync<T>() where T : class => Task.FromResult(Plugins.OfType<T>().FirstOrDefault());
	}
}
