/*
 * One button in the class selection list, bound to a ClassSelectionUI.ClassOptionData through
 * IDataView. Set swaps between class and random icon images, enables a locked tooltip with unlock
 * progress for locked options, and puts the button in Disabled or Enabled state. Clear hides it
 * and drops the data. SetActivated and SetInteractable use _button directly, which is filled only
 * once Button has been read, as Set does.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class ClassSelectionIcon : MonoBehaviour, IDataView<ClassSelectionUI.ClassOptionData, SaveManager>, IDataViewBase {

    public GameUISelectableButton Button {
        get {
            // Caches the GetComponent lookup on first access.
            return this._button ?? (this._button = base.GetComponent<GameUISelectableButton>());
        }
    }

    [SerializeField]
    private List<Image> classIcons;

    [SerializeField]
    private List<Image> randomIcons;

    [Space]
    [SerializeField]
    private TooltipProviderComponent lockedTooltipProvider;

    [SerializeField]
    [LocalizedTextKey]
    private string lockedTooltipTitleKey;

    private bool activated;

    private GameUISelectableButton _button;

    private Animator animator;

    public ClassSelectionUI.ClassOptionData data { get; private set; }

    public bool IsEnabled
	{
		get
		{
			// True only in the Enabled state, so an icon that is Activated or Disabled counts as
			// not enabled.
			return this.Button.state == GameUISelectableButton.State.Enabled;
		}
	}

	public void Set(ClassSelectionUI.ClassOptionData data, SaveManager saveManager, int index)
	{
		if (data == null)
		{
			this.Clear();
			return;
		}
		this.data = data;
		base.gameObject.SetActive(true);
		// Without classData the sprites are left as they were; for random options those images are
		// hidden next anyway.
		if (data.classData)
		{
			this.classIcons.ForEach(delegate(Image i)
			{
				i.sprite = data.classData.GetIcon();
			});
		}
		this.classIcons.ForEach(delegate(Image i)
		{
			i.gameObject.SetActive(!data.isRandom);
		});
		this.randomIcons.ForEach(delegate(Image i)
		{
			i.gameObject.SetActive(data.isRandom);
		});
		if (this.lockedTooltipProvider)
		{
			this.lockedTooltipProvider.enabled = data.isLocked;
			if (data.isLocked)
			{
				// A locked option must carry classData, since the unlock progress text comes from
				// it.
				this.lockedTooltipProvider.SetTooltipLocalized(this.lockedTooltipTitleKey.Localize(), data.classData.GetFullClassUnlockProgressString(saveManager), TooltipDesigner.TooltipDesignType.Default);
			}
		}
		this.Button.SetState(data.isLocked ? GameUISelectableButton.State.Disabled : GameUISelectableButton.State.Enabled, false);
	}

	public void Clear()
	{
		base.gameObject.SetActive(false);
		this.data = null;
	}

	public void SetActivated(bool activated)
	{
		// Locked icons keep their Disabled state and never switch to Activated.
		if (!this.data.isLocked)
		{
			this._button.SetState(activated ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled, false);
		}
	}

    public void SetInteractable(bool isInteractable) {
        _button.interactable = isInteractable;
    }

	public void SetHighlighted(bool highlight)
	{
        // The Animator is looked up once and reused; the "Flash" bool drives the attract
        // highlight.
        animator = animator ?? GetComponent<Animator>();
        animator?.SetBool("Flash", highlight);
	}
}
