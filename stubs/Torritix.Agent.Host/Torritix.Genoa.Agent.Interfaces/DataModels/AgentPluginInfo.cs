// Stand-in for the Torritix agent host's plugin info model.
using System;

namespace Torritix.Genoa.Agent.Interfaces.DataModels
{
	/// <summary>
	/// A plugin's state, as the agent reports it
	/// </summary>
	public class AgentPluginInfo
	{
		public string PluginName { get; set; }
		public Guid PluginGuid { get; set; }
		public string PluginVersion { get; set; }
		public string PluginDescription { get; set; }
		public string PluginApiVersion { get; set; }
		public string PluginState { get; set; }
		public bool PluginEnabled { get; set; }
		public bool PoliciesEnforced { get; set; }
	}
}
