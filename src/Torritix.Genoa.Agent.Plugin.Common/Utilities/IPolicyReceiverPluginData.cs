using System;

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
	/// <summary>
	/// Cached data of a plugin that receives policies
	/// </summary>
	public interface IPolicyReceiverPluginData
	{
		/// <summary>
		/// The iteration of the last policy that was applied
		/// </summary>
		Int64 PolicyIteration { get; set; }
	}
}
