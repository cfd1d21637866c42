// Stand-in for the Torritix agent's Sub Agent Control plugin, which commands the sub agents of the machine:
// a restart prints the sub agent's GUID and records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;

namespace Torritix.Insights.Agent
{
	/// <summary>
	/// Records the sub agents that it is asked to restart
	/// </summary>
	public class SubAgentControlStandIn : ISubAgentControl
	{
		readonly TextWriter _output;

		public SubAgentControlStandIn(TextWriter output)
		{
			_output = output;
		}

		public List<Guid> RestartedSubAgents { get; } = new List<Guid>();

		public Task<bool> RestartSubAgentAsync(Guid subAgentId)
		{
			lock (RestartedSubAgents)
				RestartedSubAgents.Add(subAgentId);
			_output.WriteLine($"Sub Agent Control: restarting sub agent {subAgentId.ToString().ToUpperInvariant()}");
			return Task.FromResult(true);
		}
	}
}
