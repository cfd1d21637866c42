using System;
using System.IO;
using Torritix.Genoa.Agent.Plugin.AgentManager.Utilities;
using Xunit;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Tests
{
	public class LifeCycleTests
	{
		[Fact]
		public void StartGivesNoPolicyAndRaisesPluginStarted()
		{
			var plugin = new AgentManagerPlugin(TestHost.CreateAgent());
			var started = false;
			plugin.PluginStarted += (sender, args) => started = true;

			plugin.OnStartPlugin();

			Assert.True(started);
			Assert.Equal("No Policy", plugin.GetAgentPluginInfo().PluginState);
		}

		[Theory]
		[InlineData("")]
		[InlineData("{\"PolicyIteration\": 3")]
		public void StartOverAnEmptyOrTruncatedCacheGivesNoPolicy(string cache)
		{
			var agent = TestHost.CreateAgent();
			Directory.CreateDirectory(agent.DataFolder);
			// The cache path is the data folder plus the plugin's identifier and .json; a file
			// that fails to parse throws JsonException, which the constructor swallows, and a null
			// result falls back to new data, so start finds no policy.
			File.WriteAllText(Path.Combine(agent.DataFolder, "Agent Manager Plugin.json"), cache);
			var plugin = new AgentManagerPlugin(agent);

			plugin.OnStartPlugin();

			Assert.Equal("No Policy", plugin.GetAgentPluginInfo().PluginState);
		}

		[Fact]
		public void StopGivesStoppedRaisesPluginStoppedAndSavesTheCache()
		{
			var agent = TestHost.CreateAgent();
			var plugin = new AgentManagerPlugin(agent);
			var stopped = false;
			plugin.PluginStopped += (sender, args) => stopped = true;
			plugin.OnStartPlugin();
			plugin.OnSetPolicies(TestHost.Policy(7, "{\"Enabled\": true}"), false);
			// Deleting the folder proves that the save on stop recreates it: SecureSavePluginCache
			// creates the directory before writing the .tmp file and moving it over the cache.
			Directory.Delete(agent.DataFolder, true);

			plugin.OnStopPlugin();

			Assert.True(stopped);
			Assert.Equal("Stopped", plugin.GetAgentPluginInfo().PluginState);
			new AgentManagerPlugin(agent);
			Assert.Equal(7, new AgentManagerDataUtility(agent, null).ReadPluginData(cache => cache.PolicyIteration));
		}

		[Fact]
		public void InfoHasThePluginsFields()
		{
			var info = new AgentManagerPlugin(TestHost.CreateAgent()).GetAgentPluginInfo();

			Assert.Equal("Agent Manager Plugin", info.PluginName);
			Assert.Equal(new Guid("EB01224B-9A7A-4589-AA68-E9EB8ACE6730"), info.PluginGuid);
			Assert.Equal("1.0.0.0", info.PluginVersion);
			Assert.StartsWith("Applies the Agent Manager policy", info.PluginDescription);
			Assert.Equal("1.0", info.PluginApiVersion);
		}
	}
}
