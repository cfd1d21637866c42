using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Tests
{
	public class MemoryConsumptionCheckTests
	{
		[Fact]
		public async Task HostRestartsTheAgentWhenItsMemoryExceedsTheThreshold()
		{
			var dataFolder = TestHost.NewDataFolder();
			Directory.CreateDirectory(dataFolder);
			var policyFile = Path.Combine(dataFolder, "policy.json");
			// A 1 KB threshold with a one second interval makes the first check exceed it.
			File.WriteAllText(policyFile, JsonConvert.SerializeObject(TestHost.Policy(1,
				"{\"Enabled\": true, \"MemoryConsumptionCheckEnabled\": true, \"MemoryConsumptionCheckInterval\": 1, \"MemoryConsumptionThreshold\": 1}")));
			var restarted = new TaskCompletionSource<bool>();

			using var agentProcess = new Process { StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Torritix.Insights.Agent"), new[] { dataFolder, policyFile })
				{ RedirectStandardInput = true, RedirectStandardOutput = true } };
			agentProcess.OutputDataReceived += (sender, line) =>
			{
				if (line.Data?.Contains("restarting sub agent A9C6E2C0-4169-424D-9523-FDAB060A4FA6") == true)
					restarted.TrySetResult(true);
			};
			agentProcess.Start();
			agentProcess.BeginOutputReadLine();
			var seen = await Task.WhenAny(restarted.Task, Task.Delay(TimeSpan.FromSeconds(30))) == restarted.Task;
			// The blank line ends Program's Console.ReadLine, so it stops the plugin and exits;
			// the kill after ten seconds keeps the process from outliving the test.
			agentProcess.StandardInput.WriteLine();
			if (!agentProcess.WaitForExit(10000))
				agentProcess.Kill();

			Assert.True(seen);
		}

		[Fact]
		public async Task RestartWithoutSubAgentControlLogsAnError()
		{
			var output = new StringWriter();
			// No plugins are registered, so FindPluginByTypeAsync yields null; ConsoleLog writes
			// the level, then the log name, hence the AGTMGR prefix.
			var plugin = new AgentManagerPlugin(TestHost.CreateAgent(output));

			await plugin.RestartAgentAsync();

			Assert.Contains("ERROR AGTMGR: RestartAgentAsync - DCF Agent could not find Sub Agent Control plugin", output.ToString());
		}
	}
}
