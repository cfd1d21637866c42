/*
 * Runs an agent plugin that accepts Agent Manager policies, tracks a small lifecycle state and,
 * when the policy enables it, periodically measures the agent process's private working set and
 * asks the sub-agent control plugin to restart a fixed sub-agent once it exceeds a threshold. The
 * host calls OnStartPlugin, then OnSetPolicies for each policy it pushes, and OnStopPlugin on
 * shutdown. OnSetPolicies blocks on ProcessPolicy, which filters stale iterations, validates and
 * migrates the payload, sets the state, re-arms the timer and persists the applied iteration
 * through the data utility. State changes go through SetManagerState, which notifies the host only
 * on a real transition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Genoa.Agent.Interfaces;
using Torritix.Genoa.Agent.Interfaces.DataModels;
using Torritix.Genoa.Agent.Plugin.Common;
using Torritix.Genoa.Agent.Plugin.Common.Interfaces;
using Torritix.Genoa.Agent.Plugin.Common.Policy.AgentManager;
using Torritix.Genoa.Agent.Plugin.Common.Utilities;
using Torritix.Genoa.Agent.Plugin.Common.GenoaRestProvider;
using Torritix.Genoa.Agent.Plugin.Resources;
using Torritix.Genoa.Agent.Plugin.AgentManager.Utilities;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;

namespace Torritix.Genoa.Agent.Plugin.AgentManager
{
	/// <summary>
	/// The GUID in this attribute is repeated as a literal in GetAgentPluginInfo, so the two must
	/// be changed together.
	/// </summary>
	[Plugin("{EB01224B-9A7A-4589-AA68-E9EB8ACE6730}", "Agent Manager Plugin", Version = "1.0")]
	public class AgentManagerPlugin : BaseAgentPlugin, IAgentManager, IReceivesPolicy
	{
		#region AgentManagerPlugin Enumerations

		/// <summary>
		/// Enum used to track the state of the AgentManager
		/// </summary>
		public enum AgentManagerSystemState
		{
			Stopped,
			Stopping,
			Starting,
			Active,
			/// <summary>
			/// Entered after a successful start and after a null policy; ProcessPolicy treats this
			/// state as "first policy" and skips its iteration check.
			/// </summary>
			NoPolicy,
			/// <summary>
			/// Set when a validated policy has Enabled false; the iteration is still cached so the
			/// same policy is not reprocessed.
			/// </summary>
			Disabled,
		}

		#endregion

		public event EventHandler PluginStarted;
		public event EventHandler PluginStopped;

		/// <summary>
		/// Parsed with Guid.Parse in RestartAgentAsync and passed to RestartSubAgentAsync to name
		/// the sub-agent that is restarted.
		/// </summary>
		private const string CsmAgentGuid = "A9C6E2C0-4169-424D-9523-FDAB060A4FA6";
		/// <summary>
		/// Divides the raw byte count from the performance counter so it can be compared with the
		/// threshold in kilobytes, e.g. 250,000,000 bytes becomes 250000.
		/// </summary>
		private const float bytesToKilobytesConversion = 1000f;

		readonly IAgent _Agent;
		readonly ISchemaValidator _schemaValidator;
		readonly ILog _Log;
		readonly CancellationTokenSource _TokenSource;
		readonly string pluginFileVersion = string.Empty;

		/// <summary>
		/// Guards the pending policy, the force flag, the applied policy and the state read in
		/// GetAgentPluginInfo.
		/// </summary>
		readonly object _syncObject = new object();
		PluginPolicy _newPluginPolicy;
		AgentManagerPolicy_V1 _agentManagerPolicy;
		AgentManagerSystemState _agentManagerSystemState;
		/// <summary>
		/// Copied from the forceApply argument of OnSetPolicies; when true, ProcessPolicy applies a
		/// policy even if its iteration is not newer than the cached one.
		/// </summary>
		bool _forceApplyPolicies = false;
		bool _enabled = true;

		#region Plugins

		IAgentManagerDataUtility _agentManagerDataUtility;
		IGenoaRestProvider _restProvider;
		Timer _timer;

		#endregion

		#region Memory Consumption Check Policy Data

		/// <summary>
		/// Copied from the enabled policy on every ProcessPolicy pass; the interval is in seconds
		/// and the threshold in kilobytes.
		/// </summary>
		bool _memoryConsumptionCheckEnabled;
		int _memoryConsumptionCheckInterval;
		int _memoryConsumptionThreshold;

		#endregion

		#region Constructor

		public AgentManagerPlugin(IAgent agent)
			: base(agent, "AGTMGR")
		{
			_Agent = agent;
			_Log = agent.CreateLogger("AGTMGR", agent.GetType());
			_schemaValidator = new SchemaValidator();
			// Cancelled by OnStopPlugin; its token is passed into ProcessPolicy so a policy
			// arriving after stop is not applied.
			_TokenSource = new CancellationTokenSource();

			try
			{
				var assembly = Assembly.GetExecutingAssembly();
				// Only reads the file version when the assembly has a location; otherwise the
				// plugin reports an empty version string.
				if (assembly.Location != null)
				{
					var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
					pluginFileVersion = fileVersionInfo.FileVersion;
				}

				_Log?.Trace("Loading cache");
				_agentManagerDataUtility = new AgentManagerDataUtility(Agent, _Log);
			}
			catch (Exception exception)
			{
				_Log?.Error(exception.Message);
				_Log?.Trace(exception.ToString());
				// Rethrows after logging so a plugin whose cache utility cannot be built fails to
				// load instead of running without it.
				throw;
			}
		}

		#endregion

		#region IAgentManager Interface Members

		/// <summary>
		/// Called when the plugin has been started and all references are set
		/// </summary>
		public void OnStartPlugin()
		{
			// Starting is set first so that the check below only moves to NoPolicy when nothing
			// else changed the state during startup.
			SetManagerState(AgentManagerSystemState.Starting);

			try
			{

				#region Instantiate Plugins

				_restProvider = new GenoaRestProvider(_Agent, _Log);
				// Replaces the data utility built in the constructor with a fresh instance bound
				// to the same agent and log.
				_agentManagerDataUtility = new AgentManagerDataUtility(_Agent, _Log);

				#endregion

				if (_agentManagerSystemState == AgentManagerSystemState.Starting)
					SetManagerState(AgentManagerSystemState.NoPolicy);

				//Provide notice of startup.
				PluginStarted?.Invoke(this, EventArgs.Empty);
				_Log.Trace("OnStartPlugin: Plugin started successfully.");
			}
			catch (Exception exp)
			{
				_Log?.Error($"OnStartPlugin: Failed during plugin start. Exception: {exp.Message}");
				_Log?.Trace($"OnStartPlugin: Stack Trace: {exp.StackTrace}");
			}
		}

		/// <summary>
		/// Called when the plugin is being stopped
		/// </summary>
		public void OnStopPlugin()
		{
			_Log?.Trace("OnStopPlugin: Stopping plugin.");

			try
			{
				// Cancels before disposing the timer and saving the cache, so a policy still in
				// ProcessPolicy after this point stops at its cancellation check.
				_TokenSource.Cancel();
				_timer?.Dispose();
				_timer = null;

				_agentManagerDataUtility.SecureSavePluginCache();

				//Provide notice of shutdown.
				PluginStopped?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception exp)
			{
				_Log?.Error($"OnStopPlugin: Failed during plugin stop. Exception: {exp.Message}");
				_Log?.Trace($"OnStopPlugin: Stack Trace: {exp.StackTrace}");
			}

			// Runs outside the try, so the state becomes Stopped even when saving the cache or
			// raising the event throws.
			SetManagerState(AgentManagerSystemState.Stopped);
		}

		/// <summary>
		/// Gets current state of the plugin
		/// </summary>
		/// <returns>AgentPluginInfo object</returns>
		public override AgentPluginInfo GetAgentPluginInfo()
		{
			var info = new AgentPluginInfo();

			// Reads the state under the same lock that ProcessPolicy holds when it changes the
			// state after a policy, so the reported value matches a finished update.
			lock (_syncObject)
			{
				info.PluginName = "Agent Manager Plugin";
				info.PluginGuid = new Guid("{EB01224B-9A7A-4589-AA68-E9EB8ACE6730}");
				info.PluginVersion = pluginFileVersion;
				info.PluginDescription = Resources.Resources.PluginDescriptionAgentManagerPlugin;
				info.PluginApiVersion = PluginLookup.AgentManager.ApiVersion;
				info.PluginState = GetManagerStateString(_agentManagerSystemState);
				info.PluginEnabled = true;
				info.PoliciesEnforced = true;
			}

			return info;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Set the current plugin state
		/// </summary>
		/// <param name="state">AgentManagerSystemState enum value</param>
		private void SetManagerState(AgentManagerSystemState state)
		{
			// Returning early keeps the host from being notified or the log written when the state
			// is unchanged, e.g. two Active policies in a row.
			if (_agentManagerSystemState == state) return;

			_Log?.Info(GetManagerStateString(state));
			_agentManagerSystemState = state;

			// Notify DCF that the plugin state has changed, so it can push out the updated plugin state.
			_Agent.NotifyPluginStateChanged();
		}

		/// <summary>
		/// Timer callback to track the memory consumption of the agent and restart it if it exceeds the threshold 
		/// specified in the memory consumption check interval
		/// </summary>
		/// <param name="state"> state object with not be used</param>
		private void RestartAgentTimerCallback(object state)
		{
			try
			{
				var agentProcess = Process.GetProcessesByName("Torritix.Insights.Agent").FirstOrDefault();
				// Uses the Windows "Process" counter category; the counter instance is chosen by
				// the process name found above.
				var workingSetCounter = new PerformanceCounter("Process", "Working Set - Private", agentProcess.ProcessName);

				if (workingSetCounter == null)
				{
					_Log.Trace($"{nameof(RestartAgentTimerCallback)} - Performance counter not found.");
					return;
				}

				_Log.Trace($"{nameof(RestartAgentTimerCallback)} - Performance counter found.");

				// NextValue returns bytes; dividing by 1000 and rounding to int gives the kilobyte
				// figure compared below.
				var currentMemoryConsumption = Convert.ToInt32(workingSetCounter.NextValue() / bytesToKilobytesConversion);

				if (currentMemoryConsumption > _memoryConsumptionThreshold)
				{
					_Log.Trace($"{nameof(RestartAgentTimerCallback)} - Agent memory consumption of {currentMemoryConsumption} KB exceeds memory consumption threshold of {_memoryConsumptionThreshold}. Restarting the agent.");

					#pragma warning disable CS4014
					// Started without awaiting so the timer thread does not block on the restart
					// call; its own catch logs any failure.
					RestartAgentAsync();
					#pragma warning restore CS4014
				}
				else
				{
					_Log.Trace($"{nameof(RestartAgentTimerCallback)} - Agent memory consumption of {currentMemoryConsumption} does not exceed memory consumption threshold of {_memoryConsumptionThreshold}. Not restarting the agent.");
				}

				// Re-arms the timer as a one-shot for one more interval, e.g. 60 seconds gives
				// 60000 ms, so the next check is timed from the end of this one.
				_timer.Change(_memoryConsumptionCheckInterval * 1000, System.Threading.Timeout.Infinite);
			}
			catch (Exception exception)
			{
				_Log.Fatal("RestartAgentTimerCallback: Failed to process startup notification: " + exception.Message);
				_Log.Trace(exception.ToString());
				return;
			}
		}

		/// <summary>
		/// Asynchronous method to send notification to the collector to restart the agent
		/// </summary>
		public async Task RestartAgentAsync()
		{
			var result = false;

			try
			{
				// Looks up whichever loaded plugin implements ISubAgentControl; a null result is
				// only logged and nothing is restarted.
				var restartAgentPlugin = await Agent.PluginManager.FindPluginByTypeAsync<ISubAgentControl>();

				if (restartAgentPlugin != null)
				{
					Log.Trace($"{nameof(RestartAgentAsync)} - Restarting the agent");
					result = await restartAgentPlugin.RestartSubAgentAsync(Guid.Parse(CsmAgentGuid));
					Log.Trace($"{nameof(RestartAgentAsync)} - Restarting the agent result: {result}");
				}
				else
					Log.Error($"{nameof(RestartAgentAsync)} - DCF Agent could not find Sub Agent Control plugin");
			}
			catch (Exception exception)
			{
				_Log.Fatal("RestartAgentAsync: Failed to process startup notification: " + exception.Message);
				_Log.Trace(exception.ToString());
				return;
			}
		}

		#endregion

		#region IReceivesPolicy Implementation

		/// <summary>
		/// Used to set a policy.
		/// </summary>
		/// <param name="newPolicies">new policy to set</param>
		/// <param name="forceApply">parameter to determine if agent should re-apply policy</param>
		public void OnSetPolicies(object newPolicies, bool forceApply)
		{
			#region Setup Policy

			// A null policy clears nothing that was already applied but moves the state to
			// NoPolicy, so the next policy bypasses the iteration check.
			if (newPolicies == null)
			{
				_Log?.Error("OnSetPolicies: New policy is null");
				SetManagerState(AgentManagerSystemState.NoPolicy);
				return;
			}

			if (newPolicies is PluginPolicy)
			{
				lock (_syncObject)
				{
					// Stored under the lock together with the force flag, because ProcessPolicy
					// reads the flag while deciding whether to skip.
					_newPluginPolicy = newPolicies as PluginPolicy;
					_forceApplyPolicies = forceApply;
				}

				_Log?.Trace("OnSetPolicies: New policy set.");
			}

			#endregion

			try
			{
				// ProcessPolicy returns an already completed task, so this call runs synchronously
				// on the caller's thread.
				ProcessPolicy(_newPluginPolicy, _TokenSource.Token).ConfigureAwait(false).GetAwaiter().GetResult();
				// Cleared after processing so a stale policy is not held between calls.
				_newPluginPolicy = null;
			}
			catch (OperationCanceledException oce) when (oce.CancellationToken == _TokenSource.Token)
			{ 
				_Log?.Trace("OnSetPolicies: Application of policy canceled.");
			}
			catch (Exception exp)
			{
				_Log?.Error($"OnSetPolicies: Failed to process policy: " + exp.Message);
				_Log?.Trace($"OnSetPolicies: Stack Trace: {exp.StackTrace}");
			}
		}

		/// <summary>
		/// Called to determine if the provided policy matches the expected schema for this plugin 
		/// </summary>
		/// <param name="policy">PluginPolicy to evaluate</param>
		/// <returns>true if policy matches plugin schema</returns>
		public bool IsValid(PluginPolicy policy)
		{
			// Validity means ValidateAndMigrate could produce a typed policy; the same call is
			// repeated inside ProcessPolicy.
			return AgentManagerPolicyManagement.GetInstance(_Log).ValidateAndMigrate(policy) != null;
		}


		/// <summary>
		/// Attempts to process the provided policy and update the plugin state
		/// If value state is unchanged there will be no log entries or updates specific to unchanged values.
		/// </summary>
		/// <param name="newPluginPolicy">policy</param>
		/// <returns>task</returns>
		private Task ProcessPolicy(PluginPolicy newPluginPolicy, CancellationToken cancellationToken)
		{
			try
			{
				// Throws if OnStopPlugin has already cancelled; the matching catch below logs it
				// and returns a completed task.
				cancellationToken.ThrowIfCancellationRequested();

				_Log?.Info($"{nameof(ProcessPolicy)}: Processing policy " +
					$"PolicyVersion: {newPluginPolicy.PolicyVersion}, " +
					$"PolicyIteration: {newPluginPolicy.PolicyIteration}");

				var cachedPolicyIteration = _agentManagerDataUtility.ReadPluginData(cache => cache.PolicyIteration);

				// Received policy is older than what we currently have, so skip this policy attempt (except that we ignore this check
				// if we're currently in the NoPolicy state as that means it's the first time we've received a policy)
				if (newPluginPolicy.PolicyIteration <= cachedPolicyIteration && _agentManagerSystemState != AgentManagerSystemState.NoPolicy && !_forceApplyPolicies)
				{
					_Log?.Info($"{nameof(ProcessPolicy)}: Skipping policy process current PolicyIteration {cachedPolicyIteration} received PolicyIteration {newPluginPolicy.PolicyIteration}");
					return Task.CompletedTask;
				}

				if (string.IsNullOrWhiteSpace(newPluginPolicy.Policy))
				{
					_Log?.Error("ProcessPolicy: Policy is null or empty unable to process");
					return Task.CompletedTask;
				}

				_Log?.Info($"ProcessPolicy: Processing policy: {newPluginPolicy.Policy}");

				//Consume the policy
				var agentManagerPolicy = AgentManagerPolicyManagement.GetInstance(_Log).ValidateAndMigrate(newPluginPolicy);

				if (agentManagerPolicy == null)
				{
					_Log?.Error("ProcessPolicy: Failed to validate/migrate policy, dropping policy.");
					return Task.CompletedTask;
				}

				lock (_syncObject)
				{
					_agentManagerPolicy = agentManagerPolicy;
					// Sets the state inside the lock so GetAgentPluginInfo sees the policy and
					// state change together.
					SetManagerState(_agentManagerPolicy.Enabled ? AgentManagerSystemState.Active : AgentManagerSystemState.Disabled);
				}

				// A disabled policy records its iteration and saves the cache, but its memory
				// settings are not read.
				if (!_agentManagerPolicy.Enabled)
				{
					_agentManagerDataUtility.UpdatePluginData(cache =>
					{
						cache.PolicyIteration = newPluginPolicy.PolicyIteration;
					});
					_agentManagerDataUtility.SecureSavePluginCache();

					return Task.CompletedTask;
				}

				_memoryConsumptionCheckEnabled = _agentManagerPolicy.MemoryConsumptionCheckEnabled;	
				_memoryConsumptionCheckInterval = _agentManagerPolicy.MemoryConsumptionCheckInterval;
				_memoryConsumptionThreshold = _agentManagerPolicy.MemoryConsumptionThreshold;

				// A zero or negative threshold falls back to 204800 KB, which the callback
				// compares against the working set in kilobytes.
				if (_memoryConsumptionThreshold <= 0)
					_memoryConsumptionThreshold = 204800;

				if (_memoryConsumptionCheckEnabled == true)
				{
					_timer?.Dispose();
					// Created disarmed and then started with Change so the field is assigned
					// before the first callback can run.
					_timer = new Timer(RestartAgentTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
					// Both due time and period are the policy interval in seconds times 1000, e.g.
					// 300 seconds gives a 300000 ms wait.
					_timer.Change(_memoryConsumptionCheckInterval * 1000, _memoryConsumptionCheckInterval * 1000);
					_Log.Trace($"{nameof(ProcessPolicy)} - Memory consumption check interval set to {_memoryConsumptionCheckInterval} seconds.");
				}
				else
				{
					_timer?.Dispose();
					_Log?.Trace("ProcessPolicy: Memory consumption check disabled");
				}

				// The iteration is cached only after the policy was applied, so a failed
				// validation leaves the old iteration and a retry is not skipped.
				_agentManagerDataUtility.UpdatePluginData(cache =>
				{
					cache.PolicyIteration = newPluginPolicy.PolicyIteration;
				});
				_agentManagerDataUtility.SecureSavePluginCache();
			}
			catch (OperationCanceledException oce) when (oce.CancellationToken == cancellationToken)
			{
				_Log?.Trace("ProcessPolicy: Policy processing canceled.");
			}
			catch (Exception exp)
			{
				_Log?.Error($"ProcessPolicy: Exception: {exp.Message}");
				_Log?.Trace($"ProcessPolicy: Stack Trace: {exp.StackTrace}");
			}

			return Task.CompletedTask;
		}

		#endregion


		#region Static Methods

		/// <summary>
		/// returns a friendly description string for the agent state.
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		private static string GetManagerStateString(AgentManagerSystemState state)
		{
			// Maps each state to a localized resource string used for both logging and the
			// reported plugin state; any value outside the enum gets the unknown text.
			switch (state)
			{
				case AgentManagerSystemState.Active:
					return Resources.Resources.ManagerStateActive;
				case AgentManagerSystemState.Stopping:
					return Resources.Resources.ManagerStateStopping;
				case AgentManagerSystemState.Stopped:
					return Resources.Resources.ManagerStateStopped;
				case AgentManagerSystemState.Starting:
					return Resources.Resources.ManagerStateStarting;
				case AgentManagerSystemState.NoPolicy:
					return Resources.Resources.ManagerStateNoPolicy;
				case AgentManagerSystemState.Disabled:
					return Resources.Resources.ManagerStateDisabled;
				default:
					return Resources.Resources.ManagerStateUnknown;
			}
		}

		#endregion
	}
}
