using System;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Utilities
{
	/// <summary>
	/// Access to the data that was cached from a prior instance of the agent.
	/// </summary>
	public interface IAgentManagerDataUtility
	{
		T ReadPluginData<T>(Func<AgentManagerData, T> read);

		void UpdatePluginData(Action<AgentManagerData> update);

		/// <summary>
		/// Writes the cached data so that a later instance of the agent can read it.
		/// </summary>
		void SecureSavePluginCache();
	}
}
