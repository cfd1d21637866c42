// Stand-in for the Torritix agent host program: does the host's part for the Agent Manager plugin and no more.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Torritix.Genoa.Agent.Interfaces.DataModels;
using Torritix.Genoa.Agent.Plugin.AgentManager;

namespace Torritix.Insights.Agent
{
	/// <summary>
	/// Torritix.Insights.Agent &lt;data folder&gt; &lt;policy file&gt;...
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Usage: Torritix.Insights.Agent <data folder> <policy file>...");
				return 1;
			}

			var agent = new StandInAgent(args[0], Console.Out);
			agent.Plugins.Plugins.Add(new SubAgentControlStandIn(Console.Out));
			var plugin = new AgentManagerPlugin(agent);

			plugin.OnStartPlugin();
			PrintInfo(plugin);
			foreach (var policyFile in args.Skip(1))
			{
				plugin.OnSetPolicies(JsonConvert.DeserializeObject<PluginPolicy>(File.ReadAllText(policyFile)), false);
				PrintInfo(plugin);
			}

			Console.ReadLine();
			plugin.OnStopPlugin();
			PrintInfo(plugin);
			return 0;
		}

		static void PrintInfo(AgentManagerPlugin plugin)
		{
			var info = plugin.GetAgentPluginInfo();
			Console.WriteLine($"{info.PluginName} {info.PluginVersion} (API {info.PluginApiVersion}): {info.PluginState}");
		}
	}
}
