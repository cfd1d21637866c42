// Stand-in for the Torritix agent host's logger interface: only the members that the plugin calls.

namespace Torritix.Client.Framework.Common
{
	/// <summary>
	/// A log that the agent creates for a plugin
	/// </summary>
	public interface ILog
	{
		void Trace(string message);
		void Info(string message);
		void Error(string message);
		void Fatal(string message);
	}
}
