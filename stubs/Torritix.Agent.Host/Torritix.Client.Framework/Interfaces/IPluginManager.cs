// Stand-in for the Torritix agent host's plugin manager interface: only the members that the plugin calls.
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Interfaces
{
	/// <summary>
	/// Hands out the plugins that the agent has loaded
	/// </summary>
	public interface IPluginManager
	{
		Task<T> FindPluginByTypeAsync<T>() where T : class;
	}
}
