namespace Torritix.Genoa.Agent.Plugin.Common.Policy.AgentManager
{
	/// <summary>
	/// Version 1 of the Agent Manager policy
	/// </summary>
	public class AgentManagerPolicy_V1
	{
		/// <summary>
		/// In the tests, a policy with only Enabled passes the schema. Absent fields read as false
		/// or 0.
		/// </summary>
		public bool Enabled { get; set; }

		public bool MemoryConsumptionCheckEnabled { get; set; }

		/// <summary>
		/// Seconds between two memory consumption checks
		/// </summary>
		public int MemoryConsumptionCheckInterval { get; set; }

		/// <summary>
		/// Memory consumption, in KB, above which the agent is restarted
		/// </summary>
		public int MemoryConsumptionThreshold { get; set; }
	}
}
