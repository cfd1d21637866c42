// Stand-in for System.Diagnostics.PerformanceCounter, the Windows performance counters, which don't run here:
// only the members that the plugin calls. NextValue() reads the process's private resident memory (RssAnon) from /proc.
using System.IO;
using System.Linq;

namespace System.Diagnostics
{
	/// <summary>
	/// The "Working Set - Private" counter of a process
	/// </summary>
	public sealed class PerformanceCounter
	{
		readonly string _instanceName;

		public PerformanceCounter(string categoryName, string counterName, string instanceName)
		{
			// Ignores the category and counter names; .NET's class reads that counter.
			_instanceName = instanceName;
		}

		/// <summary>
		/// Reads the private working set, in bytes, of the process named by the instance
		/// </summary>
		public float NextValue()
		{
			var process = Process.GetProcessesByName(_instanceName).First();
			var rssAnon = File.ReadLines($"/proc/{process.Id}/status").First(line => line.StartsWith("RssAnon:"));
			return float.Parse(rssAnon.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
		}
	}
}
