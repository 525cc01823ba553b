/*
 * Shows one-off notification dialogs for corrupt assets, metagame copying, file IO errors, signing
 * out and DLC mount failures, each raised by a signal and handled by its own coroutine. Every
 * coroutine waits until CanDisplayDialog allows a dialog, pauses briefly, then asks the injected
 * ScreenManager to show it. Each coroutine's controller field is non-null while that coroutine
 * runs, so signals of the same kind that arrive meanwhile are dropped. Static flags remember the
 * once-only dialogs across instances of this component. Listeners are registered in Start and
 * removed in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

public class AppDialogNotifications : MonoBehaviour, IClient
{
	/// <summary>
	/// Static, so it is shared across instances and outlives them; it is indexed by (int)DLC, so
	/// only DLC values 0 to 7 fit, and BitArray.Get or Set throws for any other value.
	/// </summary>
	private static BitArray _hasShownDlcMountFailedDialogBit = new(8);

	/// <summary>
	/// Public static so any code can ask for the sign-out dialog; the Action receives the created
	/// Dialog through Dialog.Data.dialogInstantiated.
	/// </summary>
	public static Signal<Action<Dialog>> ShowSignOutDialogSignal = new Signal<Action<Dialog>>();
	/// <summary>
	/// The payload is the DLC, the product name, the error code and the retry action for the Yes
	/// button, in that order.
	/// </summary>
	public static Signal<DLC, string, string, Action> ShowDlcMountFailedDialogSignal = new Signal<DLC, string, string, Action>();

	/// <summary>
	/// Each controller is non-null from the moment its handler starts the coroutine until the
	/// coroutine's last line clears it.
	/// </summary>
	private CoroutineController _coroutineCorruptAsset;
	private CoroutineController _coroutineCopyingMetagame;
	private CoroutineController _coroutineFileIOError;
	private CoroutineController _coroutineSigningOut;
	private CoroutineController _coroutineDlcMountFailed;

	private ScreenManager _screenManager;
	private IPlatformServices _platformServices;

	/// <summary>
	/// Static, so once set to true these flags block the dialog for as long as the process runs,
	/// even if this component is recreated.
	/// </summary>
	private static bool _hasShownCorruptAssetDialog;
	private static bool _hasShownCopyingMetagameDialog;

	private void Start()
	{
		DepInjector.AddClient(this);

		CoreSignals.CorruptAssetSignal.AddListener(HandleCorruptAssetSignal);
		CoreSignals.MetagameCopiedToEnvSignal.AddListener(HandleCopyingMetagameSignal);
		CoreSignals.FileIOErrorSignal.AddListener(HandleFileIOErrorSignal);

		ShowSignOutDialogSignal.AddListener(ShowSigningOutDialog);
		ShowDlcMountFailedDialogSignal.AddListener(ShowDlcMountFailedDialog);
	}

	private void OnDestroy()
	{
		DepInjector.RemoveClient(this);

		CoreSignals.CorruptAssetSignal.RemoveListener(HandleCorruptAssetSignal);
		CoreSignals.MetagameCopiedToEnvSignal.RemoveListener(HandleCopyingMetagameSignal);
		CoreSignals.FileIOErrorSignal.RemoveListener(HandleFileIOErrorSignal);

		ShowSignOutDialogSignal.RemoveListener(ShowSigningOutDialog);
		ShowDlcMountFailedDialogSignal.RemoveListener(ShowDlcMountFailedDialog);

		// Pending coroutines are stopped here so that none of them touches this component after it
		// is destroyed.
		_coroutineCorruptAsset?.Stop();
		_coroutineCorruptAsset = null;
		_coroutineCopyingMetagame?.Stop();
		_coroutineCopyingMetagame = null;
		_coroutineFileIOError?.Stop();
		_coroutineFileIOError = null;
		_coroutineDlcMountFailed?.Stop();
		_coroutineDlcMountFailed = null;
	}
	
	public void NewProviderAvailable(IProvider newProvider)
	{
		// Until the ScreenManager is mapped, CanDisplayDialog returns false, so any dialog
		// coroutine keeps waiting.
		DepInjector.MapProvider(newProvider, ref _screenManager);
		DepInjector.MapProvider(newProvider, ref _platformServices);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
		//No op.
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		// Once the ScreenManager is unmapped, waiting coroutines stall again, and one already past
		// its wait skips its dialog through the null check.
		DepInjector.UnmapProvider(removeProvider, ref _screenManager);
		DepInjector.UnmapProvider(removeProvider, ref _platformServices);
	}

	/// <summary>
	/// Returns false when there is no ScreenManager, when a full-screen loading screen is up, or
	/// when the intro FMV or intro logos screen is active. A loading screen in any other display
	/// style does not block dialogs.
	/// </summary>
	private bool CanDisplayDialog()
	{
		if (_screenManager == null)
		{
			return false;
		}

		bool loadingIsDisplaying = LoadingScreen.IsDisplaying();
		bool loadingFullyDisplayingIsValid = LoadingScreen.GetDisplayStyle() == LoadingScreen.DisplayStyle.FullScreen;
		
		bool introFmvIsShowing = _screenManager.GetScreenActive(ScreenName.IntroFmv);
		bool introLogosAreShowing = _screenManager.GetScreenActive(ScreenName.IntroLogos);

		if ((loadingIsDisplaying && loadingFullyDisplayingIsValid) ||
			introFmvIsShowing ||
			introLogosAreShowing)
		{
			return false;
		}

		return true;
	}
	
	#region Corrupt Assets
	private void HandleCorruptAssetSignal()
	{
		// Shown at most once per process, and never while an earlier request is still pending.
		if (_hasShownCorruptAssetDialog == false && _coroutineCorruptAsset == null)
		{
			_coroutineCorruptAsset = this.StartCoroutineController(ShowCorruptAssetDialog());
		}
	}
	
	private IEnumerator ShowCorruptAssetDialog()
	{
		yield return new WaitUntil(() => CanDisplayDialog());

		// After the delay the display conditions are not checked again; only the null check guards
		// the dialog.
		yield return new WaitForSeconds(0.3f);

		if (_screenManager != null)
		{
			Dialog.Data dialogData = new ()
			{
				content = "Message_CorruptedAssets".GetLocKeyForPlatform().Localize(),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				isKeptActiveAcrossBaseScreenChange = true,
			};

			yield return _screenManager.WaitForDialog(dialogData, null);
			// The flag is set only after the WaitForDialog yield completes, so if the coroutine is
			// stopped earlier, a later signal can request the dialog again.
			_hasShownCorruptAssetDialog = true;
		}

		_coroutineCorruptAsset = null;
	}
	#endregion
	
	#region Copying Metagame
	private void HandleCopyingMetagameSignal()
	{
		// This dialog appears only in the PublicTest network environment; in any other environment
		// the signal is ignored.
		if (_hasShownCopyingMetagameDialog == false &&
		    _coroutineCopyingMetagame == null &&
		    AppManager.EnvironmentConfig.Environment == EnvironmentConfig.NetworkEnvironment.PublicTest)
		{
			_coroutineCopyingMetagame = this.StartCoroutineController(ShowCopyingMetagameDialog());
		}
	}
	
	private IEnumerator ShowCopyingMetagameDialog()
	{
		yield return new WaitUntil(() => CanDisplayDialog());

		yield return new WaitForSeconds(0.1f);

		if (_screenManager != null)
		{
			Dialog.Data dialogData = new ()
			{
				content = "Message_CopyingMetagame".Localize(),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
			};

			yield return _screenManager.WaitForDialog(dialogData, null, true);
			_hasShownCopyingMetagameDialog = true;
		}
		
		_coroutineCopyingMetagame = null;
	}
	#endregion
	
	#region File IO Error
	/// <summary>
	/// There is no shown-once flag here, so the error can repeat; while one error is pending, later
	/// messages are dropped, so the first msgKey wins.
	/// </summary>
	private void HandleFileIOErrorSignal(string msgKey)
	{
		if (_coroutineFileIOError == null)
		{
			_coroutineFileIOError = this.StartCoroutineController(ShowFileIOErrorDialog(msgKey));
		}
	}
	
	private IEnumerator ShowFileIOErrorDialog(string msgKey)
	{
		yield return new WaitUntil(() => CanDisplayDialog());

		yield return new WaitForSeconds(0.3f);

		if (_screenManager != null)
		{
			Dialog.Data dialogData = new ()
			{
				content = msgKey.Localize(),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				isKeptActiveAcrossBaseScreenChange = true,
			};

			yield return _screenManager.WaitForDialog(dialogData, null);
		}

		_coroutineFileIOError = null;
	}
	#endregion
	
	#region Signing Out
	private void ShowSigningOutDialog(Action<Dialog> dialogInstantiated)
	{
		if (_coroutineSigningOut == null)
		{
			_coroutineSigningOut = this.StartCoroutineController(ShowSigningOutDialogCoroutine(dialogInstantiated));
		}
	}
	
	private IEnumerator ShowSigningOutDialogCoroutine(Action<Dialog> dialogInstantiated)
	{
		// ShowDialog below is not awaited, so the controller clears right after the request, and a
		// later sign-out signal can show a second dialog.
		yield return new WaitUntil(CanDisplayDialog);

		yield return new WaitForSeconds(0.3f);

		if (_screenManager != null)
		{
			// The dialog has no buttons and key-close is off; the caller gets the instance through
			// dialogInstantiated.
			Dialog.Data data = new Dialog.Data()
			{
				content = "Message_User_SigningOut".Localize(),
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				hideAllButtons = true,
				allowKeyToClose = false,
				dialogInstantiated = dialogInstantiated,
				isKeptActiveAcrossBaseScreenChange = true,
			};

			_screenManager.ShowDialog(data, null);
		}

		_coroutineSigningOut = null;
	}
	#endregion
	
	#region DLC Mount Failed
	private void ShowDlcMountFailedDialog(DLC dlc, string productName, string errorCode, Action retryCallback)
	{
		// Only one DLC dialog can be pending at a time, whatever the DLC; a signal for another DLC
		// during the wait is dropped. The dlc itself is not passed to the coroutine.
		if (_coroutineDlcMountFailed == null && _hasShownDlcMountFailedDialogBit.Get((int)dlc) == false)
		{
			_coroutineDlcMountFailed = this.StartCoroutineController(ShowDlcMountFailedDialogCoroutine(productName, errorCode, retryCallback));
		}
	}
	
	private IEnumerator ShowDlcMountFailedDialogCoroutine(string productName, string errorCode, Action retryCallback)
	{
		yield return new WaitUntil(CanDisplayDialog);

		yield return new WaitForSeconds(0.3f);

		if (_screenManager != null)
		{
			Dialog.Data data = new Dialog.Data()
			{
				content = string.Format("Message_DlcMountFailed".GetLocKeyForPlatform().Localize(), productName, errorCode),
				button1Text = "Yes".Localize(),
				button2Text = "No".Localize(),
				callback1 = retryCallback,
				anchor = Dialog.Anchor.Center,
				showOverlay = false,
				isKeptActiveAcrossBaseScreenChange = true,
			};

			_screenManager.ShowDialog(data, null);
		}

		_coroutineDlcMountFailed = null;
	}
	
	public static void ClearHasShownDlcMountFailedDialog(DLC dlc)
	{
		// Clearing the bit lets this DLC pass the check in ShowDlcMountFailedDialog again.
		_hasShownDlcMountFailedDialogBit.Set((int)dlc, false);
	}
	#endregion
}
