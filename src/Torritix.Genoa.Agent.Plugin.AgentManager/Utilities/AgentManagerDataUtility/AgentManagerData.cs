using System;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.AgentManager.Utilities
{
	/// <summary>
	/// Holds the information published by the agent manager plugin 
	/// </summary>
	public sealed class AgentManagerData : IPolicyReceiverPluginData
    {
		#region Public - Plugin Data

        /// <summary>
        /// Overall enabled/disabled state of the Agent Manager
        /// </summary>
		public bool Enabled { get; set; }

        /// <summary>
        /// Flag that determines if memory consumption check is enabled.
        /// </summary>
		public bool MemoryConsumptionCheckEnabled { get; set; }

        /// <summary>
        /// Memory consumption check interval to restart agent.
        /// </summary>
		public int MemoryConsumptionCheckInterval { get; set; }

        /// <summary>
        /// Memory consumption threshold to restart agent.
        /// </summary>
		public int MemoryConsumptionThreshold { get; set; }

        /// <summary>
        /// The current iteration of the policy that has been applied for Agent Manager.
        /// </summary>
        public Int64 PolicyIteration { get; set; }

        #endregion
    }
}
