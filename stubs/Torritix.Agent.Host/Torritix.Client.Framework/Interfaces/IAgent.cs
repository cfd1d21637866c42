// Stand-in for the Torritix agent host's agent interface: only the members that the plugin calls.
using System;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
	/// <summary>
	/// The agent that hosts the plugins
	/// </summary>
	public interface IAgent
	{
		/// <summary>
		/// Folder where the plugins keep their caches
		/// </summary>
		string DataFolder { get; }

		IPluginManager PluginManager { get; }

		ILog CreateLogger(string name, Type type);

		void NotifyPluginStateChanged();
	}
}
