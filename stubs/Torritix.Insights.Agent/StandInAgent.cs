// Stand-in for the Torritix agent host: a plain IAgent with a data folder, console logs and a plugin manager.
using System;
using System.IO;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Insights.Agent
{
	/// <summary>
	/// The agent that hosts the plugin
	/// </summary>
	public class StandInAgent : IAgent
	{
		readonly TextWriter _output;

		public StandInAgent(string dataFolder, TextWriter output)
		{
			DataFolder = dataFolder;
			_output = TextWriter.Synchronized(output);
		}

		public string DataFolder { get; }

		public StandInPluginManager Plugins { get; } = new StandInPluginManager();

		public IPluginManager PluginManager => Plugins;

		public ILog CreateLogger(string name, Type type) => new ConsoleLog(name, _output);

		public void NotifyPluginStateChanged() => _output.WriteLine("Agent: plugin state changed");
	}
}
