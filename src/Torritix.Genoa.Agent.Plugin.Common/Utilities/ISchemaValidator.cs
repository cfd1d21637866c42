using System.Collections.Generic;

namespace Torritix.Genoa.Agent.Plugin.Common.Utilities
{
	/// <summary>
	/// Validates JSON against a JSON schema
	/// </summary>
	public interface ISchemaValidator
	{
		/// <returns>the errors, none when the JSON matches the schema</returns>
		IList<string> Validate(string json, string schema);
	}
}
