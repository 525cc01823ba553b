/*
 * Unity component that owns the game's language selection. On Start it lists the enabled languages
 * of the main language source, records the device language code and offers itself for dependency
 * injection. While enabled, it keeps a global parameter handler registered with I2 Localization.
 * Once the preferences manager is mapped, it listens for language changes, applies the stored
 * language at once, and switches only to a supported language.
 */
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using UnityEngine;

public class LanguageManager : MonoBehaviour, IProvider, IClient
{
	/// <summary>
	/// Language entry holding the display name, the code and the key used to localize the name.
	/// </summary>
	public struct LanguageName
	{
		public readonly string language;

		public readonly string languageCode;

		public readonly string languageNameKey;

		public LanguageName(string language, string languageCode)
		{
			this.language = language;
			this.languageCode = languageCode;
			languageNameKey = LocalizationUtil.GetLanguageNameKey(languageCode);
		}
	}

	[SerializeField]
	private ReplacementStringsData _replacementStringsData;

	private LocalizationGlobalParameterHandler _paramHandler;

	private PreferencesManager _preferencesManager;

	private string _systemLanguageCode = string.Empty;

	public List<LanguageName> SupportedLanguages { get; } = new List<LanguageName>(10);

	private void Start()
	{
		AppManager.LogManagerStartBegin(GetType());
		Init();
		DepInjector.AddProvider(this);
		AppManager.LogManagerStartEnd(GetType());
	}

	private void OnDestroy()
	{
		_preferencesManager?.languageChanged.RemoveListener(HandleLanguageChanged);
		DepInjector.Remove(this);
	}

	private void OnEnable()
	{
		// The handler is built once and reused, so enabling again only re-registers it; in
		// dictionary mode its keyword table is fixed at creation.
		if (_paramHandler == null)
		{
			_paramHandler = new LocalizationGlobalParameterHandler(_replacementStringsData, useDict: true);
		}
		_paramHandler.Register();
	}

	private void OnDisable()
	{
		_paramHandler?.UnRegister();
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		// Runs only when the new provider maps to the preferences manager. It subscribes, then
		// applies the saved language immediately so the choice takes effect without waiting for a
		// change event.
		if (DepInjector.MapProvider(newProvider, ref _preferencesManager))
		{
			_preferencesManager.languageChanged.AddListener(HandleLanguageChanged);
			HandleLanguageChanged(_preferencesManager.Language);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref _preferencesManager);
	}

	private void Init()
	{
		SupportedLanguages.Clear();
		LanguageSourceData mainLanguageSource = LocalizationUtil.GetMainLanguageSource();
		foreach (LanguageData mLanguage in mainLanguageSource.mLanguages)
		{
			if (mLanguage.IsEnabled())
			{
				SupportedLanguages.Add(new LanguageName(mLanguage.Name, mLanguage.Code));
			}
		}
		// Cleared first so that it stays empty when the device language is not supported.
		_systemLanguageCode = string.Empty;
		string supportedLanguage = LocalizationManager.GetSupportedLanguage(LocalizationManager.GetCurrentDeviceLanguage(false), true);
		if (!string.IsNullOrEmpty(supportedLanguage))
		{
			_systemLanguageCode = LocalizationManager.GetLanguageCode(supportedLanguage);
		}
	}

	public void HandleLanguageChanged(string languageCodeNew)
	{
		// Unknown codes are ignored, and a code equal to the current one dispatches no signal, so
		// listeners fire only on a real change.
		if (IsValidLanguage(languageCodeNew) && LocalizationManager.CurrentLanguageCode != languageCodeNew)
		{
			LocalizationManager.CurrentLanguageCode = languageCodeNew;
			CoreSignals.LanguageChanged.Dispatch();
		}
	}

	private bool IsValidLanguage(string languageCode)
	{
		// Matches by code against the enabled languages collected in Init; before Init has run the
		// list is empty and every code is rejected.
		return SupportedLanguages.FindIndex((LanguageName lang) => lang.languageCode == languageCode) >= 0;
	}
}
