using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Genoa.Agent.Interfaces.DataModels;

namespace Torritix.Genoa.Agent.Plugin.Common
{
	/// <summary>
	/// Base of the agent's plugins: holds the agent and the plugin's log
	/// </summary>
	public abstract class BaseAgentPlugin
	{
		protected BaseAgentPlugin(IAgent agent, string logName)
		{
			Agent = agent;
			// GetType() gives the derived plugin's type, not BaseAgentPlugin's, so each plugin's
			// logger carries its own type. A null agent throws here.
			Log = agent.CreateLogger(logName, GetType());
		}

		public IAgent Agent { get; }

		public ILog Log { get; }

		/// <summary>
		/// Gets current state of the plugin
		/// </summary>
		public abstract AgentPluginInfo GetAgentPluginInfo();
	}
}
