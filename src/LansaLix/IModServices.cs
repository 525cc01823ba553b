using System;

namespace LansaLix
{
	/// <summary>
	/// Only Enabled and NeedsRestart count as success; NeedsRestart still requires a restart.
	/// </summary>
	public enum PlatformModEnabledResultStatus {
		Enabled, // success
		NeedsRestart, // success, restart
		Disabled, // ux action on state
		PendingInstallOfModLoader, // preponderant error
		Failed, // generic failure, wordsmith for assorted system error
	}

	public interface IModServices {
		PlatformModEnabledResultStatus SetModSupportEnabled(bool enabled, Action<PlatformModEnabledResultStatus> pendingResultCallback);
		ModDefinition[] GetModInformation();
		ModDefinition GetCoreModInformation();
		void SetModEnabled(ModDefinition definition, bool enabled);
		bool OpenModBrowser();
		bool OpenModDetails(ModDefinition definition);
	}
}
