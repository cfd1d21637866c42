using System;
using System.IO;
using Torritix.Genoa.Agent.Interfaces.DataModels;
using Torritix.Insights.Agent;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Tests
{
	/// <summary>
	/// The stand-in agent over a new data folder, and the policies that it hands to the plugin
	/// </summary>
	public static class TestHost
	{
		/// <summary>
		/// A new folder under the temp path, not yet created, so each test has its own cache.
		/// </summary>
		public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		/// <summary>
		/// TextWriter.Null discards the logs unless a test passes its own writer.
		/// </summary>
		public static StandInAgent CreateAgent(TextWriter output = null) => new StandInAgent(NewDataFolder(), output ?? TextWriter.Null);

		/// <summary>
		/// PolicyVersion is always "1"; only the iteration and the JSON vary.
		/// </summary>
		public static PluginPolicy Policy(long iteration, string policy) => new PluginPolicy { PolicyVersion = "1", PolicyIteration = iteration, Policy = policy };
	}
}
