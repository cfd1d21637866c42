// Stand-in for the Torritix agent host's plugin policy model.
using System;

namespace Torritix.Genoa.Agent.Interfaces.DataModels
{
	/// <summary>
	/// A policy that the agent hands to a plugin
	/// </summary>
	public class PluginPolicy
	{
		public string PolicyVersion { get; set; }
		public Int64 PolicyIteration { get; set; }

		/// <summary>
		/// The plugin's policy as JSON
		/// </summary>
		public string Policy { get; set; }
	}
}
