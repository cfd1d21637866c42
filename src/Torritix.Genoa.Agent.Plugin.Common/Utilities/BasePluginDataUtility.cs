using System;
using System.IO;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
	/// <summary>
	/// Keeps a plugin's data in a cache, in the agent's data folder, that outlives the agent.
	/// </summary>
	/// <typeparam name="T">the plugin's data</typeparam>
	public abstract class BasePluginDataUtility<T> where T : class, IPolicyReceiverPluginData, new()
	{
		readonly object _syncObject = new object();
		readonly string _cachePath;
		readonly T _pluginData;

		protected BasePluginDataUtility(IAgent agent, ILog log)
		{
			// PluginCacheIdentifier is read in the base constructor, before the derived
			// constructor runs, so it must not depend on the derived class's fields.
			_cachePath = Path.Combine(agent.DataFolder, PluginCacheIdentifier + ".json");
			try
			{
				// A missing file, an empty file (which deserializes to null) or a truncated one
				// (JsonException) all fall through to a fresh T. Other read errors still throw.
				_pluginData = File.Exists(_cachePath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_cachePath)) : null;
			}
			catch (JsonException)
			{
			}
			// From here on, _pluginData is never null.
			_pluginData ??= new T();
			log?.Trace($"Plugin cache {_cachePath}: PolicyIteration {_pluginData.PolicyIteration}");
		}

		/// <summary>
		/// Return a string representing the path where this plugin serializes its data.
		/// </summary>
		protected abstract string PluginCacheIdentifier { get; }

		public TResult ReadPluginData<TResult>(Func<T, TResult> read)
		{
			// The delegate runs under the lock. It must not keep the object, because updates
			// change it in place.
			lock (_syncObject)
				return read(_pluginData);
		}

		public void UpdatePluginData(Action<T> update)
		{
			lock (_syncObject)
				update(_pluginData);
		}

		/// <summary>
		/// Writes the plugin's data to its cache
		/// </summary>
		public void SecureSavePluginCache()
		{
			lock (_syncObject)
			{
				// The folder may have been removed since start; the stop test deletes it.
				Directory.CreateDirectory(Path.GetDirectoryName(_cachePath));
				File.WriteAllText(_cachePath + ".tmp", JsonConvert.SerializeObject(_pluginData));
				// The cache is written to a .tmp file and then moved over the old one, so a failed
				// write leaves the previous cache whole.
				File.Move(_cachePath + ".tmp", _cachePath, true);
			}
		}
	}
}
