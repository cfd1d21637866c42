// Stand-in for the Torritix agent host's plugin annotation.
using System;

namespace Torritix.Client.Framework.Common.Annotations
{
	/// <summary>
	/// Marks a class as an agent plugin, with its guid, name and version
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginAttribute : Attribute
	{
		public PluginAttribute(string guid, string name)
		{
			Guid = guid;
			Name = name;
		}

		public string Guid { get; }
		public string Name { get; }
		public string Version { get; set; }
	}
}
