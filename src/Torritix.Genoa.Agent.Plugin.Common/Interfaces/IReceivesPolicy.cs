using Torritix.Genoa.Agent.Interfaces.DataModels;

namespace Torritix.Genoa.Agent.Plugin.Common.Interfaces
{
	/// <summary>
	/// A plugin that the agent hands policies to
	/// </summary>
	public interface IReceivesPolicy
	{
		/// <summary>
		/// In the tests, forceApply applies a policy even when its iteration is older than the last
		/// one applied.
		/// </summary>
		void OnSetPolicies(object newPolicies, bool forceApply);

		bool IsValid(PluginPolicy policy);
	}
}
