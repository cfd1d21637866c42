/*
 * Checks how policies set the plugin's state: enabled gives Active, disabled gives Disabled, null
 * gives No Policy, and older iterations and invalid policies leave the state as it was.
 */
using Xunit;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Tests
{
	public class PolicyTests
	{
		const string Enabled = "{\"Enabled\": true}";
		const string Disabled = "{\"Enabled\": false}";

		static AgentManagerPlugin StartPlugin()
		{
			var plugin = new AgentManagerPlugin(TestHost.CreateAgent());
			plugin.OnStartPlugin();
			return plugin;
		}

		static string State(AgentManagerPlugin plugin) => plugin.GetAgentPluginInfo().PluginState;

		[Fact]
		public void EnabledPolicyGivesActiveAndDisabledPolicyGivesDisabled()
		{
			var plugin = StartPlugin();

			// Iterations rise from call to call, so the skip of older iterations never hides what
			// a step tests.
			plugin.OnSetPolicies(TestHost.Policy(1, Enabled), false);
			Assert.Equal("Active", State(plugin));

			plugin.OnSetPolicies(TestHost.Policy(2, Disabled), false);
			Assert.Equal("Disabled", State(plugin));
		}

		[Fact]
		public void OlderIterationIsSkippedUnlessForced()
		{
			var plugin = StartPlugin();
			plugin.OnSetPolicies(TestHost.Policy(5, Enabled), false);

			// Iteration 4 is below the applied 5, so it is skipped; with forceApply the same
			// policy is applied anyway.
			plugin.OnSetPolicies(TestHost.Policy(4, Disabled), false);
			Assert.Equal("Active", State(plugin));

			plugin.OnSetPolicies(TestHost.Policy(4, Disabled), true);
			Assert.Equal("Disabled", State(plugin));
		}

		[Fact]
		public void PolicyThatBreaksTheSchemaOrIsNotJsonIsDroppedAndNullGivesNoPolicy()
		{
			var plugin = StartPlugin();
			plugin.OnSetPolicies(TestHost.Policy(1, Enabled), false);

			// Three policies the plugin drops: no Enabled, an interval given as a string, and text
			// that isn't JSON, whose error ValidateAndMigrate catches and turns into null like a
			// schema failure.
			plugin.OnSetPolicies(TestHost.Policy(2, "{\"MemoryConsumptionThreshold\": 10}"), false);
			plugin.OnSetPolicies(TestHost.Policy(3, "{\"Enabled\": false, \"MemoryConsumptionCheckInterval\": \"5\"}"), false);
			plugin.OnSetPolicies(TestHost.Policy(4, "Enabled: false"), false);
			Assert.Equal("Active", State(plugin));

			plugin.OnSetPolicies(null, false);
			Assert.Equal("No Policy", State(plugin));
		}

		[Fact]
		public void IsValidOnlyWhenThePolicyMatchesTheSchema()
		{
			var plugin = StartPlugin();

			Assert.True(plugin.IsValid(TestHost.Policy(1, "{\"Enabled\": true, \"MemoryConsumptionCheckEnabled\": true, \"MemoryConsumptionCheckInterval\": 60, \"MemoryConsumptionThreshold\": 204800}")));
			// Enabled given as the number 1 instead of a boolean fails validation.
			Assert.False(plugin.IsValid(TestHost.Policy(1, "{\"Enabled\": 1}")));
		}
	}
}
