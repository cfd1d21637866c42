using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Genoa.Agent.Plugin.Common.Policy.AgentManager;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Utilities
{
    /// <summary>
    /// Utility class that provides methods to access data that was cached from a prior instance of the agent. 
    /// </summary>
    public sealed class AgentManagerDataUtility : BasePluginDataUtility<AgentManagerData>, IAgentManagerDataUtility
    {
		/// <summary>
		/// Both arguments go to the base unchanged. Saved data is found through
		/// PluginCacheIdentifier, so changing that value leaves earlier cached data unread.
		/// </summary>
		public AgentManagerDataUtility(IAgent p_agent, ILog p_log)
			: base (p_agent, p_log)
		{

		}

		#region BasePluginDataUtility Overrides

		/// <summary>
		/// Return a string representing the path where this plugin serializes its data.
		/// </summary>
		protected override string PluginCacheIdentifier { get { return "Agent Manager Plugin"; } }

		#endregion
	}
}
