namespace Torritix.Genoa.Agent.Plugin.Common
{
	/// <summary>
	/// Constants of the agent's plugins
	/// </summary>
	public static class PluginLookup
	{
		public static class AgentManager
		{
			/// <summary>
			/// InfoHasThePluginsFields expects PluginApiVersion to be "1.0", the same as this
			/// value.
			/// </summary>
			public const string ApiVersion = "1.0";
		}
	}
}
