// Stand-in for the Torritix agent's Sub Agent Control plugin interface: only the members that the plugin calls.
using System;
using System.Threading.Tasks;

namespace Torritix.UnifiedAgent.SubAgentControl.Interfaces
{
	/// <summary>
	/// Controls the agent's sub agents
	/// </summary>
	public interface ISubAgentControl
	{
		Task<bool> RestartSubAgentAsync(Guid subAgentId);
	}
}
