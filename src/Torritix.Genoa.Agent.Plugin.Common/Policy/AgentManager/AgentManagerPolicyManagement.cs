using System;
using System.IO;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Genoa.Agent.Interfaces.DataModels;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;

namespace Torritix.Genoa.Agent.Plugin.Common.Policy.AgentManager
{
	/// <summary>
	/// Validates Agent Manager policies against their schema and reads them
	/// </summary>
	public sealed class AgentManagerPolicyManagement
	{
		static readonly object _instanceLock = new object();
		static AgentManagerPolicyManagement _instance;

		readonly ILog _log;
		readonly ISchemaValidator _schemaValidator = new SchemaValidator();
		readonly string _schemaV1;

		AgentManagerPolicyManagement(ILog log)
		{
			_log = log;
			// The schema must be embedded under exactly this name. Otherwise the stream is null,
			// StreamReader throws, and GetInstance fails without creating the instance.
			using (var reader = new StreamReader(typeof(AgentManagerPolicyManagement).Assembly.GetManifestResourceStream("AgentManagerPolicy_V1.schema.json")))
				_schemaV1 = reader.ReadToEnd();
		}

		/// <summary>
		/// Only the first caller's log is kept. Later callers get the same instance, and their log
		/// is ignored.
		/// </summary>
		public static AgentManagerPolicyManagement GetInstance(ILog log)
		{
			lock (_instanceLock)
				return _instance ?? (_instance = new AgentManagerPolicyManagement(log));
		}

		/// <summary>
		/// Validates the policy against the V1 schema, the only version, and reads it
		/// </summary>
		/// <returns>the policy, or null when it isn't JSON or breaks the schema</returns>
		public AgentManagerPolicy_V1 ValidateAndMigrate(PluginPolicy policy)
		{
			// Any exception is logged and gives null, never a throw. This covers a null policy and
			// text that isn't JSON.
			try
			{
				var errors = _schemaValidator.Validate(policy.Policy, _schemaV1);
				if (errors.Count == 0)
					return JsonConvert.DeserializeObject<AgentManagerPolicy_V1>(policy.Policy);

				_log?.Error($"{nameof(ValidateAndMigrate)}: Policy breaks the schema: {string.Join("; ", errors)}");
			}
			catch (Exception exception)
			{
				_log?.Error($"{nameof(ValidateAndMigrate)}: Policy can't be read: {exception.Message}");
			}

			return null;
		}
	}
}
