/*
 * Forms the shared base for compendium pages, with mostly no-op or false-returning virtual hooks
 * for input, page turning and cheats. Initialize stores the screen and manager references and
 * reads the metagame save once. Open and Close show or hide the page's GameObject and raise the
 * matching enabled or disabled signal on its main navigation layer. The language-change listener
 * is added in Start and removed in OnDestroy, so subclasses that override either method should
 * call the base version.
 */
using LansaLix;
using UnityEngine;

public class CompendiumSection : MonoBehaviour
{
	[SerializeField]
	protected CompendiumScreen.Section _section;

	[SerializeField]
	protected BaseNavigationLayer mainNavLayer;

	protected CompendiumScreen compendiumScreen;

	protected AssetLoadingManager assetLoadingManager;

	protected SaveManager saveManager;

	protected MetagameSaveData metagameSave;

	protected SoundManager soundManager;

	public CompendiumScreen.Section section => _section;

	protected virtual void Start()
	{
		CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
	}

	protected virtual void OnDestroy()
	{
		CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
	}

	public virtual void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
	{
		this.compendiumScreen = compendiumScreen;
		this.assetLoadingManager = assetLoadingManager;
		this.saveManager = saveManager;
		// The save is read once here, so metagameSave keeps pointing at whatever save object
		// GetMetagameSave returned at Initialize time.
		metagameSave = saveManager.GetMetagameSave();
		this.soundManager = soundManager;
	}

	public virtual void RemoveListeners()
	{
	}

	public virtual void Open(bool openedFromGameplay)
	{
		base.gameObject.SetActive(value: true);
		// The null-conditional skips the signal when no navigation layer is assigned. Showing the
		// page happens before the layer is announced as enabled.
		GameObjectUtil.OrNull(mainNavLayer)?.LayerEnabledSignal.Dispatch(mainNavLayer);
	}

	public virtual void Close()
	{
		base.gameObject.SetActive(value: false);
		GameObjectUtil.OrNull(mainNavLayer)?.LayerDisabledSignal.Dispatch(mainNavLayer);
	}

	public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return false;
	}

	public virtual bool CanTurnPage(PageTurnZone.TurnDir dir)
	{
		return false;
	}

	public virtual bool CanNavigationTurnPage(PageTurnZone.TurnDir dir)
	{
		return false;
	}

	public virtual void TurnPage(int dir)
	{
	}

	public virtual void DiscoverAllCheat(MetagameSaveData saveData)
	{
	}

	protected virtual void OnLanguageChanged()
	{
	}

	public virtual void SetLayerNavigatable(bool navigatable)
	{
		// Turns selectable navigation on or off for everything under this page's transform.
		InputManager.ToggleSelectableNavigation(base.transform, navigatable);
	}
}
