/*
 * Runs a modal overlay for choosing one card from the hand. Open stores the chosen callback,
 * filter and error type, and sets labels and buttons. SelectCard animates the picked card to a
 * slot and shows the confirm button once the move ends. Confirming starts Finish, which hides the
 * controls, waits on each registered chosen callback with the selected card's state, then calls
 * Close to run and clear the completion actions. The hide button toggles the selection screen so
 * the hand can be viewed, and all screen input is swallowed while a selection resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class HandSelectionUI : MonoBehaviour
{
	/// <summary>
	/// Returning true excludes a card, because CanSelectCard negates the result.
	/// </summary>
	public delegate bool FilterCardStateDelegate(CardState cardState);

	/// <summary>
	/// Returns a coroutine that Finish yields on, so the overlay does not close until it completes.
	/// </summary>
	public delegate IEnumerator CardStateChosenDelegate(CardState chosenCardState, CardManager cardManager);

	public class Params
	{
		public string descriptionKey;

		public string overrideActionKey;

		public CardStateChosenDelegate cardChosenCallback;

		public FilterCardStateDelegate filterCallback;

		public CardSelectionBehaviour.SelectionError selectionErrorType = CardSelectionBehaviour.SelectionError.None;

		public float instantApplyDelay;

		public bool allowShowHide;

		public Sprite sourceIcon;

		public CardManager cardManager;
	}

	[SerializeField]
	private HandUI handUI;

	[SerializeField]
	private Transform overlay;

	[SerializeField]
	private TMP_Text instructionsDescriptionLabel;

	[SerializeField]
	private Transform selectedCardPosition;

	[Space]
	[SerializeField]
	private float selectedCardScale = 0.7f;

	[SerializeField]
	private GameUISelectableButton confirmButton;

	[SerializeField]
	private TMP_Text confirmButtonLabel;

	[SerializeField]
	private GameUISelectableButton hideButton;

	[SerializeField]
	private TMP_Text hideButtonLabel;

	[SerializeField]
	private Transform selectionScreenTransform;

	[SerializeField]
	private Transform hideButtonHighlightImage;

	[SerializeField]
	private Transform additionalInfoTransform;

	[SerializeField]
	private TMP_Text showHideButtonDescription;

	[SerializeField]
	private Image sourceImage;

	[Space]
	[SerializeField]
	[LocalizedTextKey]
	private string confirmButtonLabelKey;

	[Space]
	[SerializeField]
	[LocalizedTextKey]
	private string showButtonLabelKey;

	[SerializeField]
	[LocalizedTextKey]
	private string hideButtonLabelKey;

	private FilterCardStateDelegate currentFilterDelegate;

	private CardSelectionBehaviour.SelectionError currentSelectionError;

	/// <summary>
	/// Open appends instead of replacing, so opening again before Close accumulates callbacks, and
	/// Finish runs all of them in order.
	/// </summary>
	private List<CardStateChosenDelegate> cardStateChosenDelegates = new List<CardStateChosenDelegate>();

	/// <summary>
	/// Each action runs once in Close and is then cleared; actions added afterwards wait for the
	/// next Close.
	/// </summary>
	private List<Action> onCompletedActions = new List<Action>();

	private bool active;

	private CardUI currentlySelectedCardUI;

	private CardManager cardManager;

	private Sequence cardAnimationSequence;

	/// <summary>
	/// True from the start of Finish until Close, and during that time ApplyScreenInput reports
	/// every input as handled.
	/// </summary>
	private bool selectionResolving;

	public bool Active => active;

	public bool Hidden => !selectionScreenTransform.gameObject.activeSelf;

	public Vector3 SelectedCardPosition => selectedCardPosition.position;

	public CardUI CurrentlySelectedCardUI => currentlySelectedCardUI;

	private void Awake()
	{
		Close();
		confirmButton.gameObject.SetActive(value: false);
		hideButton.gameObject.SetActive(value: false);
		hideButtonHighlightImage.gameObject.SetActive(value: false);
		additionalInfoTransform.gameObject.SetActive(value: false);
	}

	private void OnDestroy()
	{
		if (cardAnimationSequence != null)
		{
			cardAnimationSequence.Kill();
			cardAnimationSequence = null;
		}
		cardStateChosenDelegates.Clear();
		onCompletedActions.Clear();
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (selectionResolving)
		{
			return true;
		}
		if (confirmButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			StartCoroutine(Finish());
			return true;
		}
		if (hideButton.TryTrigger(triggeredUI, triggeredMappingID))
		{
			// Flips the screen's visibility but still returns false, so the input is not reported
			// as consumed.
			bool setActive = !selectionScreenTransform.gameObject.activeSelf;
			ShowHandSelectionUI(setActive);
		}
		return false;
	}

	private void ShowHandSelectionUI(bool setActive)
	{
		selectionScreenTransform.gameObject.SetActive(setActive);
		// The highlight and the extra info panel show only while the selection screen is hidden.
		hideButtonHighlightImage.gameObject.SetActive(!setActive);
		additionalInfoTransform.gameObject.SetActive(!setActive);
		CurrentlySelectedCardUI?.SetCardVisible(setActive);
		string key = (setActive ? hideButtonLabelKey : showButtonLabelKey);
		hideButtonLabel.text = key.Localize();
		handUI.UpdateAllCardUIs();
	}

	public bool IsShowing()
	{
		return selectionScreenTransform.gameObject.activeSelf;
	}

	public void OnCompleted(Action callback)
	{
		onCompletedActions.Add(callback);
	}

	public void Open(Params parameters)
	{
		active = true;
		base.gameObject.SetActive(value: true);
		overlay.gameObject.SetActive(value: true);
		hideButtonHighlightImage.gameObject.SetActive(value: false);
		additionalInfoTransform.gameObject.SetActive(value: false);
		cardManager = parameters.cardManager;
		instructionsDescriptionLabel.gameObject.SetActive(value: true);
		instructionsDescriptionLabel.text = parameters.descriptionKey.Localize();
		cardStateChosenDelegates.Add(parameters.cardChosenCallback);
		currentFilterDelegate = parameters.filterCallback;
		currentSelectionError = parameters.selectionErrorType;
		ClearCurrentlySelectedCardUI();
		confirmButton.gameObject.SetActive(value: false);
		hideButton.gameObject.SetActive(parameters.allowShowHide);
		hideButtonLabel.text = hideButtonLabelKey.Localize();
		sourceImage.sprite = parameters.sourceIcon;
		// The source image is disabled when no icon is given.
		sourceImage.enabled = parameters.sourceIcon != null;
		showHideButtonDescription.text = parameters.descriptionKey.Localize();
		string key = confirmButtonLabelKey;
		if (!string.IsNullOrEmpty(parameters.overrideActionKey))
		{
			key = parameters.overrideActionKey;
		}
		confirmButtonLabel.text = key.Localize();
	}

	public void Close()
	{
		selectionResolving = false;
		active = false;
		base.gameObject.SetActive(value: false);
		ClearCurrentlySelectedCardUI();
		currentFilterDelegate = null;
		currentSelectionError = CardSelectionBehaviour.SelectionError.None;
		// Completion actions run before both lists are cleared, and the filter and error type are
		// reset before that.
		foreach (Action onCompletedAction in onCompletedActions)
		{
			onCompletedAction();
		}
		cardStateChosenDelegates.Clear();
		onCompletedActions.Clear();
	}

	public CardSelectionBehaviour.SelectionError GetCurrentSelectionError()
	{
		return currentSelectionError;
	}

	public bool CanSelectCard(CardUI cardUI)
	{
		if (currentFilterDelegate == null)
		{
			return true;
		}
		// A null filter accepts every card.
		return !currentFilterDelegate(cardUI.GetCardState());
	}

	public bool SelectCard(CardUI cardUI)
	{
		// Selecting forces the screen visible. Choosing the already-selected card again hands the
		// deselection to handUI and returns false.
		ShowHandSelectionUI(setActive: true);
		if (cardUI == currentlySelectedCardUI)
		{
			handUI.DeselectCardFromHand();
			return false;
		}
		// The previous card gets its interactivity back before the new card is made
		// non-interactive.
		ClearCurrentlySelectedCardUI();
		currentlySelectedCardUI = cardUI;
		cardUI.EnableInteractivity(isInteractive: false);
		if (cardAnimationSequence != null)
		{
			cardAnimationSequence.Kill();
		}
		cardAnimationSequence = cardUI.AnimateMovement(SelectedCardPosition, Vector3.zero, selectedCardScale);
		// The confirm button appears only after the move finishes, and on navigation devices it
		// also takes focus.
		cardAnimationSequence.OnComplete(delegate
		{
			confirmButton.gameObject.SetActive(value: true);
			if (InputManager.Inst.currentInputModeUsesNavigation)
			{
				InputManager.Inst.SelectGameUIComponent(confirmButton);
			}
		});
		return true;
	}

	public CardUI UnSelectCard()
	{
		// Killing the sequence keeps its OnComplete from showing the confirm button afterwards.
		if (cardAnimationSequence != null)
		{
			cardAnimationSequence.Kill();
			cardAnimationSequence = null;
		}
		// Returns the card that was selected, or null if none, after restoring its interactivity.
		CardUI result = currentlySelectedCardUI;
		ClearCurrentlySelectedCardUI();
		confirmButton.gameObject.SetActive(value: false);
		return result;
	}

	private IEnumerator Finish()
	{
		selectionResolving = true;
		if (cardAnimationSequence != null)
		{
			cardAnimationSequence.Kill();
			cardAnimationSequence = null;
		}
		// Focus is cleared only if the confirm button currently holds it.
		if (confirmButton.IsGameUIComponent(InputManager.Inst.GetSelectedGameUIComponent()))
		{
			InputManager.Inst.SelectGameUIComponent(null);
		}
		confirmButton.gameObject.SetActive(value: false);
		hideButton.gameObject.SetActive(value: false);
		overlay.gameObject.SetActive(value: false);
		instructionsDescriptionLabel.gameObject.SetActive(value: false);
		foreach (CardStateChosenDelegate cardStateChosenDelegate in cardStateChosenDelegates)
		{
			if (cardStateChosenDelegate != null)
			{
				// Each non-null callback runs to completion before the next one starts, and all
				// receive the same selected card state.
				yield return cardStateChosenDelegate(currentlySelectedCardUI.GetCardState(), cardManager);
			}
		}
		Close();
	}

	private void ClearCurrentlySelectedCardUI()
	{
		currentlySelectedCardUI?.EnableInteractivity(isInteractive: true);
		currentlySelectedCardUI = null;
	}
}
