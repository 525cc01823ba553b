/*
 * TooltipContent holds one tooltip's text, optional icon, design type and id.
 * LocalizedTooltipProvider builds its main tooltip from localized title and body keys. It appends
 * the display name of the first key bound to the control that a nearby UI component triggers on
 * click, unless the input mode uses navigation. It rebuilds on control mapping, input mode and
 * language changes. A tooltip added from outside is stored as a single extra entry that stays
 * after the main one across rebuilds.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public struct TooltipContent
{
	public string title;
	public string body;
	public Sprite icon;
	public TooltipDesigner.TooltipDesignType designType;
	public string tooltipId;
	public TooltipUI.IconPosition iconPosition;

	public TooltipContent(string title, string body, TooltipDesigner.TooltipDesignType designType = TooltipDesigner.TooltipDesignType.Default, string tooltipId = null)
	{
		this.title = title;
		this.body = body;
		// This constructor always leaves the icon null and sets IconPosition to None.
		icon = null;
		this.designType = designType;
		this.tooltipId = tooltipId;
		iconPosition = TooltipUI.IconPosition.None;
	}

	public TooltipContent(string title, string body, Sprite icon,
		TooltipUI.IconPosition iconPosition = TooltipUI.IconPosition.Content,
		TooltipDesigner.TooltipDesignType designType = TooltipDesigner.TooltipDesignType.Default, string tooltipId = null)
	{
		this.title = title;
		this.body = body;
		this.icon = icon;
		this.designType = designType;
		this.tooltipId = tooltipId;
		this.iconPosition = iconPosition;
	}

	/// <summary>
	/// True only when title and body are null or whitespace and there is no icon; a default struct
	/// counts as empty, so additionalTooltip starts empty.
	/// </summary>
	public bool IsEmpty()
	{
		return string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(body) && icon == null;
	}
}

public class LocalizedTooltipProvider : TooltipProviderComponent
{
	[SerializeField] private TooltipDesigner.TooltipDesignType style;
	[SerializeField, LocalizedTextKey(false)] private string tooltipTitleKey;
	[SerializeField, LocalizedTextKey(false)] private string tooltipBodyKey;
	
	
	private InputManager.Controls _mappingID;
	private string _keyMappedToControl;
	
	private TooltipContent additionalTooltip;

	private void Start()
	{
		// The order matters: the key is derived from the mapping ID, and RefreshTooltip reads
		// _keyMappedToControl through GetKeyMappingText.
		_mappingID = FindMappingID();
		_keyMappedToControl = FindKeyMappedToControl(_mappingID);
		
		RefreshTooltip();

		CoreSignals.ControlMappingChanged.AddListener(OnControlMappingChanged);
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
		CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
	}

	private void OnDestroy()
	{
		CoreSignals.ControlMappingChanged.RemoveListener(OnControlMappingChanged);
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
		CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
	}

	private TooltipContent CreateTooltipContent()
	{
		return new TooltipContent(FormatTitleAndKeyMapping(tooltipTitleKey.GetLocKeyForPlatform().Localize(), GetKeyMappingText()),
			tooltipBodyKey.GetLocKeyForPlatform().Localize(), style);
	}

	private string FormatTitleAndKeyMapping(string title, string keyMapping)
	{
		// Navigation input or an empty key mapping leaves the title unchanged; otherwise the
		// localized format receives the title as argument 0 and the key name as argument 1.
		if (InputManager.Inst.currentInputModeUsesNavigation || string.IsNullOrEmpty(keyMapping))
		{
			return title;
		}
	
		return string.Format("TooltipFormat_TitleAndKeyMapping".Localize(), title, keyMapping);
	}

	private InputManager.Controls FindMappingID()
	{
		// Children are searched before parents; if neither yields a UI component, the control is
		// NONE.
		IGameUIComponent gameUIComponent = GetComponentInChildren<IGameUIComponent>();
		if (gameUIComponent == null)
		{
			gameUIComponent = GetComponentInParent<IGameUIComponent>();
		}
	
		if (gameUIComponent == null)
		{
			return InputManager.Controls.NONE;
		}
	
		return gameUIComponent.GetOnClickedMappingID();
	}

	private string GetKeyMappingText()
	{
		UserKeyMappingHelper.KeyDef keyDef = InputManager.Inst.GetUserKeyMappingHelper().GetKeyDef(_keyMappedToControl);
		// When no key definition is found, this returns an empty string, so
		// FormatTitleAndKeyMapping falls back to the bare title.
		if (keyDef == null)
		{
			return string.Empty;
		}
		
		return keyDef.GetDisplayName();
	}
	
	private static string FindKeyMappedToControl(InputManager.Controls mappingID)
	{
		if (mappingID == InputManager.Controls.NONE)
		{
			return null;
		}
		List<UserKeyMappingHelper.KeyDef> keysMappedToControl = InputManager.Inst.GetUserKeyMappingHelper().GetKeysMappedToControl(mappingID);
		if (keysMappedToControl.Count == 0)
		{
			return null;
		}
		// When several keys map to the control, only the first one's name is used.
		return keysMappedToControl[0].name;
	}
	
	private void OnControlMappingChanged()
	{
		var newKeyMappedToControl = FindKeyMappedToControl(_mappingID);

		// The tooltip is rebuilt only when the bound key actually changed.
		if (newKeyMappedToControl != _keyMappedToControl)
		{
			_keyMappedToControl = newKeyMappedToControl;
			RefreshTooltip();
		}
	}

	private void OnInputModeChanged(InputDeviceType newDeviceId, InputDeviceType previousDeviceId)
	{
		RefreshTooltip();
	}

	private void OnLanguageChanged()
	{
		RefreshTooltip();
	}

	public void RefreshTooltip()
	{
		ClearTooltips();
		
		// This calls base.AddTooltip because the override below calls RefreshTooltip, so using it
		// here would recurse without end.
		base.AddTooltip(CreateTooltipContent());

		if (!additionalTooltip.IsEmpty())
		{
			base.AddTooltip(additionalTooltip);
		}
	}

	/// <summary>
	/// Replaces the single additional tooltip instead of appending, so a second call overwrites the
	/// first; the list is then rebuilt with it.
	/// </summary>
	public override void AddTooltip(TooltipContent tooltip)
	{
		additionalTooltip = tooltip;
		RefreshTooltip();
	}
}
