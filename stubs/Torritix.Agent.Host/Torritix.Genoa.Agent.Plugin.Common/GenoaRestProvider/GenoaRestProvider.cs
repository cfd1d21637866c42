// Stand-in for the Genoa server's REST client: the server can't be had here, and the plugin only constructs it.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Genoa.Agent.Plugin.Common.GenoaRestProvider
{
	/// <summary>
	/// REST client of the Genoa server
	/// </summary>
	public class GenoaRestProvider : IGenoaRestProvider
	{
		public GenoaRestProvider(IAgent agent, ILog log)
		{
		}
	}
}
