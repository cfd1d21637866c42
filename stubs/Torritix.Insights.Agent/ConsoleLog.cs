// Stand-in for the Torritix agent host's logger: writes each line, with its level, to the console.
using System;
using System.IO;
using Torritix.Client.Framework.Common;

namespace Torritix.Insights.Agent
{
	/// <summary>
	/// A log that writes each line with its level
	/// </summary>
	public class ConsoleLog : ILog
	{
		readonly string _name;
		readonly TextWriter _output;

		public ConsoleLog(string name, TextWriter output)
		{
			_name = name;
			_output = output;
		}

		public void Trace(string message) => Write("TRACE", message);
		public void Info(string message) => Write("INFO", message);
		public void Error(string message) => Write("ERROR", message);
		public void Fatal(string message) => Write("FATAL", message);

		void Write(string level, string message) => _output.WriteLine($"{DateTime.Now:HH:mm:ss} {level} {_name}: {message}");
	}
}
