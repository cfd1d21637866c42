// Stand-in for the Genoa server's REST client interface; the plugin calls none of its members.

namespace Torritix.Genoa.Agent.Plugin.Common.GenoaRestProvider
{
	/// <summary>
	/// REST client of the Genoa server
	/// </summary>
	public interface IGenoaRestProvider
	{
	}
}
