using System.Collections.Generic;
using System.Linq;
using NJsonSchema;

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
	/// <summary>
	/// Validates JSON against a JSON schema with NJsonSchema
	/// </summary>
	public class SchemaValidator : ISchemaValidator
	{
		/// <returns>the errors, none when the JSON matches the schema</returns>
		public IList<string> Validate(string json, string schema)
		{
			// Each call parses the schema again and blocks until NJsonSchema's async parse
			// completes. Text that isn't JSON throws instead of giving errors.
			return JsonSchema.FromJsonAsync(schema).GetAwaiter().GetResult().Validate(json).Select(error => error.ToString()).ToList();
		}
	}
}
