// Stand-in for the Torritix agent host's Agent Manager plugin interface.
using System;
using Torritix.Genoa.Agent.Interfaces.DataModels;

namespace Torritix.Genoa.Agent.Interfaces
{
	/// <summary>
	/// The Agent Manager plugin as the agent calls it
	/// </summary>
	public interface IAgentManager
	{
		event EventHandler PluginStarted;
		event EventHandler PluginStopped;

		void OnStartPlugin();
		void OnStopPlugin();
		AgentPluginInfo GetAgentPluginInfo();
	}
}
