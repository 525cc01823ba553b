/*
 * Lists every allowable user key mapping as rows (one row per bound key, or a single empty row
 * when the mapping has no keys) and lets the player bind, add or remove keys. Pressing Bind or Add
 * on a row puts the screen in binding mode. Update then polls for the first bindable key held
 * down, and BindKey validates it. A coroutine asks about each other mapping already using that key
 * before writing the result to preferencesManager.KeyMappings. The keyMappingsChanged listener
 * rebuilds the rows whenever the preferences change, and initialization waits until both
 * preferencesManager and inputManager are available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

public sealed class KeyMappingScreen : UIScreen
{
	/// <summary>
	/// Carries everything one row needs: keyDef is null for a mapping with no keys, and the three
	/// callbacks route the row's buttons back to this screen.
	/// </summary>
	public class KeyMappingRowData
	{
		public readonly UserKeyMapping mapping;

		public readonly UserKeyMappingHelper.KeyDef keyDef;

		public readonly UserKeyMappingHelper.MappingDef mappingDef;

		public readonly Action<KeyMappingRowData> bindCallback;

		public readonly Action<KeyMappingRowData> addCallback;

		public readonly Action<KeyMappingRowData> removeCallback;

		public KeyMappingRowData(UserKeyMapping mapping, UserKeyMappingHelper.KeyDef keyDef, UserKeyMappingHelper.MappingDef mappingDef, Action<KeyMappingRowData> bindCallback, Action<KeyMappingRowData> addCallback, Action<KeyMappingRowData> removeCallback)
		{
			this.mapping = mapping;
			this.keyDef = keyDef;
			this.mappingDef = mappingDef;
			this.bindCallback = bindCallback;
			this.addCallback = addCallback;
			this.removeCallback = removeCallback;
		}
	}

	[SerializeField]
	private VerticalLayoutGroup layout;

	[SerializeField]
	private GameUISelectableButton resetButton;

	/// <summary>
	/// The player's stored overrides; any mapping not found here is filled in from the helper's
	/// defaults by FindUserKeyMapping.
	/// </summary>
	private UserKeyMappings keyMappings;

	/// <summary>
	/// Non-null means the screen is in binding mode and this row is waiting for a key press.
	/// </summary>
	private KeyMappingRowData currentlyRemapping;

	/// <summary>
	/// True when binding mode came from Bind, so the row's old key is swapped out; false when it
	/// came from Add, so the key is added alongside.
	/// </summary>
	private bool replaceBinding;

	/// <summary>
	/// Frame on which a binding key was captured; ApplyScreenInput swallows bindable keys on that
	/// frame so the same press does not also act as a screen control.
	/// </summary>
	private int frameCapturedBindInput;

	private PreferencesManager preferencesManager;

	private List<KeyMappingRow> rows = new List<KeyMappingRow>();

	protected override void Start()
	{
		base.Start();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Pairs with the AddListener in NewProviderAvailable, so a destroyed screen no longer
		// receives mapping changes.
		preferencesManager?.keyMappingsChanged.RemoveListener(HandleKeyMappingsChanged);
	}

	private void Update()
	{
		DetectBindingKeyPress();
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.KeyMapping;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.NONE;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		if (DepInjector.MapProvider(newProvider, ref preferencesManager))
		{
			preferencesManager.keyMappingsChanged.AddListener(HandleKeyMappingsChanged);
		}
	}

	protected override bool CanInitialize()
	{
		if (base.CanInitialize() && preferencesManager != null)
		{
			return inputManager != null;
		}
		return false;
	}

	protected override void Initialize()
	{
		base.Initialize();
		ClearBindingMode();
		RebuildRows(preferencesManager.KeyMappings);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// While waiting for a key, and on the frame one was captured, bindable presses are
		// consumed here so that, for example, a key also mapped to Cancel does not close the
		// screen.
		if ((IsInBindingMode() || frameCapturedBindInput == Time.frameCount) && IsBindableKeyCode(mapping.keyCode))
		{
			return true;
		}
		// Rows get the first chance at input; the first row that handles it stops the search.
		foreach (KeyMappingRow row in rows)
		{
			if (row.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
			{
				return true;
			}
		}
		switch (triggeredMappingID)
		{
		case InputManager.Controls.Cancel:
		case InputManager.Controls.Close:
		case InputManager.Controls.Escape:
			SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
			ClearBindingMode();
			Close();
			break;
		case InputManager.Controls.Clicked:
		case InputManager.Controls.Submit:
			if (triggeredUI != null && triggeredUI.IsGameUIComponent(resetButton))
			{
				SetDefaultMapping();
			}
			break;
		}
		// Every other input is reported as handled, so nothing passes through this screen.
		return true;
	}

	private void HandleKeyMappingsChanged(UserKeyMappings newUserMappings)
	{
		RebuildRows(newUserMappings);
	}

	private void RebuildRows(UserKeyMappings newUserMappings)
	{
		keyMappings = newUserMappings;
		List<KeyMappingRowData> list = new List<KeyMappingRowData>();
		foreach (UserKeyMappingHelper.MappingDef allowableUserMapping in inputManager.GetUserKeyMappingHelper().GetAllowableUserMappings())
		{
			UserKeyMapping userKeyMapping = FindUserKeyMapping(allowableUserMapping);
			// A mapping without keys still gets one row, with a null keyDef, so the player has
			// something to bind to.
			if (!userKeyMapping.HasAnyKeys())
			{
				list.Add(new KeyMappingRowData(userKeyMapping, null, allowableUserMapping, OnBindButton, OnAddButton, OnRemoveButton));
				continue;
			}
			foreach (string key in userKeyMapping.GetKeys())
			{
				UserKeyMappingHelper.KeyDef keyDef = inputManager.GetUserKeyMappingHelper().GetKeyDef(key);
				list.Add(new KeyMappingRowData(userKeyMapping, keyDef, allowableUserMapping, OnBindButton, OnAddButton, OnRemoveButton));
			}
		}
		// The returned list replaces rows, so ApplyScreenInput always iterates the views for the
		// current data.
		rows = GameObjectUtil.PopulateViewList<KeyMappingRowData, KeyMappingRow>(layout, list);
	}

	private void SetDefaultMapping()
	{
		// An empty set leaves no overrides, so after rebuilding every mapping falls back to its
		// default keys.
		preferencesManager.KeyMappings = new UserKeyMappings();
	}

	private bool IsInBindingMode()
	{
		return currentlyRemapping != null;
	}

	private void ClearBindingMode()
	{
		currentlyRemapping = null;
	}

	/// <summary>
	/// Ignored while another row is already waiting for a key.
	/// </summary>
	private void OnBindButton(KeyMappingRowData data)
	{
		if (!IsInBindingMode())
		{
			currentlyRemapping = data;
			replaceBinding = true;
		}
	}

	private void OnAddButton(KeyMappingRowData data)
	{
		if (!IsInBindingMode())
		{
			currentlyRemapping = data;
			replaceBinding = false;
		}
	}

	/// <summary>
	/// On an empty row keyDef is null, so RemoveKey does nothing.
	/// </summary>
	private void OnRemoveButton(KeyMappingRowData data)
	{
		if (!IsInBindingMode())
		{
			RemoveKey(data.mapping, data.keyDef);
		}
	}

	/// <summary>
	/// A left click is never accepted as a binding, because left clicks also drive this screen's
	/// buttons; any other key counts only if the helper has a key definition for it.
	/// </summary>
	private bool IsBindableKeyCode(KeyCode keyCode)
	{
		switch (keyCode)
		{
		case KeyCode.None:
		case KeyCode.Mouse0:
			return false;
		default:
			return inputManager.GetUserKeyMappingHelper().GetKeyDef(keyCode) != null;
		}
	}

	private void DetectBindingKeyPress()
	{
		if (!IsInBindingMode() || !UnityEngine.Input.anyKeyDown)
		{
			return;
		}
		// Runs only on frames where some key went down; the first bindable held key in enum order
		// becomes the binding.
		KeyCode[] values = (KeyCode[])Enum.GetValues(typeof(KeyCode));
		for (int i = 0; i < values.Length; i++)
		{
			KeyCode keyCode = values[i];
			if (IsBindableKeyCode(keyCode) && UnityEngine.Input.GetKey(keyCode))
			{
				UserKeyMapping mapping = currentlyRemapping.mapping;
				// Null when the row was empty, in which case nothing is removed on replace.
				string keyDefNameOld = currentlyRemapping.keyDef?.name;
				// Leaves binding mode before the conflict dialogs appear, so their key presses are
				// not captured as further bindings and the row buttons respond again.
				ClearBindingMode();
				frameCapturedBindInput = Time.frameCount;
				BindKey(mapping, keyDefNameOld, replaceBinding, keyCode);
				break;
			}
		}
	}

	private void BindKey(UserKeyMapping mapping, string keyDefNameOld, bool replace, KeyCode keyCode)
	{
		UserKeyMappingHelper.KeyDef keyDef = inputManager.GetUserKeyMappingHelper().GetKeyDef(keyCode);
		if (keyDef == null)
		{
			Log.Warning(LogGroups.UI, $"Not allowed to bind a key to {keyDef.GetDisplayName()}");
		}
		else if (!replace && mapping.HasKey(keyDef.name))
		{
			UserKeyMappingHelper.MappingDef mappingDef = inputManager.GetUserKeyMappingHelper().GetMappingDef(mapping.mappingDefName);
			Log.Warning(LogGroups.UI, $"Key {keyDef.GetDisplayName()} is already bound to {mappingDef.GetDisplayName()}");
		}
		else
		{
			// Runs as a coroutine because each conflict dialog must wait for the player's answer.
			this.StartCoroutineController(BindKey_Part2(mapping, keyDefNameOld, replace, keyDef));
		}
	}

	private IEnumerator BindKey_Part2(UserKeyMapping mapping, string keyDefNameOld, bool replace, UserKeyMappingHelper.KeyDef keyDef)
	{
		// Each other mapping already using the key gets its own dialog, shown one at a time.
		foreach (UserKeyMapping mappingWithKey in GatherOtherMappingsOfKey(mapping, keyDef.name))
		{
			UserKeyMappingHelper.MappingDef mappingDef = inputManager.GetUserKeyMappingHelper().GetMappingDef(mappingWithKey.mappingDefName);
			bool unmap = false;
			bool allow = false;
			// Button 1 removes the key from the other mapping; button 2 or closing the dialog
			// keeps the key on both mappings.
			screenManager.ShowDialog(new Dialog.Data
			{
				content = string.Format("ScreenKeyMapping_ConflictDialog_Message".Localize(), keyDef.GetDisplayName(), mappingDef.GetDisplayName()),
				showOverlay = false,
				callbackClose = delegate
				{
					allow = true;
				},
				button1Text = "DialogConfirmation_Button1".Localize(),
				callback1 = delegate
				{
					unmap = true;
				},
				button2Text = "DialogConfirmation_Button2".Localize(),
				callback2 = delegate
				{
					allow = true;
				}
			});
			// Suspends the coroutine until one of the dialog callbacks sets a flag.
			yield return new WaitUntil(() => unmap | allow);
			if (unmap)
			{
				// setPrefs is false, so preferences are written only once, at the end, after the
				// new key is added.
				RemoveKey(mappingWithKey, keyDef, setPrefs: false);
			}
		}
		if (replace && keyDefNameOld != null)
		{
			mapping.RemoveKey(keyDefNameOld);
		}
		mapping.AddKey(keyDef);
		// Records the edited mapping in the user set, since FindUserKeyMapping may have supplied
		// it from defaults.
		keyMappings.Add(mapping);
		preferencesManager.KeyMappings = keyMappings;
	}

	private void RemoveKey(UserKeyMapping mapping, UserKeyMappingHelper.KeyDef removeKeyDef, bool setPrefs = true)
	{
		// Preferences change only when the key was actually present and removed.
		if (removeKeyDef != null && mapping.RemoveKey(removeKeyDef.name))
		{
			keyMappings.Add(mapping);
			if (setPrefs)
			{
				preferencesManager.KeyMappings = keyMappings;
			}
		}
	}

	private List<UserKeyMapping> GatherOtherMappingsOfKey(UserKeyMapping mappingThis, string keyDefName)
	{
		List<UserKeyMapping> list = new List<UserKeyMapping>();
		foreach (UserKeyMappingHelper.MappingDef allowableUserMapping in inputManager.GetUserKeyMappingHelper().GetAllowableUserMappings())
		{
			UserKeyMapping userKeyMapping = FindUserKeyMapping(allowableUserMapping);
			// Compares references, skipping the mapping being edited.
			if (userKeyMapping != mappingThis && userKeyMapping.HasKey(keyDefName))
			{
				list.Add(userKeyMapping);
			}
		}
		return list;
	}

	private UserKeyMapping FindUserKeyMapping(UserKeyMappingHelper.MappingDef mappingDef)
	{
		UserKeyMapping userKeyMapping = keyMappings.FindMappingDef(mappingDef.name);
		if (userKeyMapping == null)
		{
			userKeyMapping = inputManager.GetUserKeyMappingHelper().GetDefaultUserMapping(mappingDef);
		}
		return userKeyMapping;
	}
}
