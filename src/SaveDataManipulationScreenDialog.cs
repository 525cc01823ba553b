/*
 * Lets the player edit the current save's deck and relics from one dialog. Start builds sorted
 * name lists for cards, blessings and enhancers from the game data. Each Action method fills the
 * shared dropdown with one of those lists and a callback. The callback reads the chosen name,
 * looks the item up again in the game data, adds it through the save manager or a reward grant,
 * and hides the dropdown. The save, player and screen managers arrive through the dependency
 * injector, so they are null until a provider has mapped them.
 */
using Malee;
using LansaLix;
using LansaLix.Loading;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public sealed class SaveDataManipulationScreenDialog : ScreenDialog, IClient
{	
	[SerializeField]
	private AllGameData _allGameData;

	[SerializeField]
	private ScreenDialogDropdown _dialogDropdown;

	[SerializeField]
	private ScreenDialogInputField _dialogInputField;

	private SaveManager _saveManager;

	private PlayerManager _playerManager;

	private ScreenManager _screenManager;

	private CardManager _cardManager;
	/// <summary>
	/// Built once in Start, sorted, and holding only non-null entries. The dropdown shows these
	/// names, and its selection is matched back to data by comparing names.
	/// </summary>
	private List<string> CardNames;
	private List<string> BlessingNames;
	private List<string> EnhancerNames;

    private void Start()
	{
		DepInjector.AddClient(this);
		_dialogDropdown.Hide();

		// The capacity is an upper bound, because null card slots are skipped and the list can end
		// up shorter.
		CardNames = new List<string>(_allGameData.GetNumCardDatas());
		for (int i = 0; i < _allGameData.GetNumCardDatas(); ++i)
        {
			CardData card = _allGameData.GetCardData(i);
			if (card != null)
            {
				CardNames.Add(card.GetName());
			}
		}
		CardNames.Sort();

		var blessings = _allGameData.GetAllCollectableRelicData();
		BlessingNames = new List<string>(blessings.Count);
		foreach (CollectableRelicData blessing in blessings)
        {
			if (blessing != null)
            {
				BlessingNames.Add(blessing.GetName());
			}
        }
		BlessingNames.Sort();

		var enhancers = _allGameData.GetAllEnhancerData();
		EnhancerNames = new List<string>(enhancers.Count);
		foreach (EnhancerData enhancer in enhancers)
		{
			if (enhancer != null)
            {
				EnhancerNames.Add(enhancer.GetName());
			}
		}
		EnhancerNames.Sort();
	}

	private void OnDestroy()
	{
		DepInjector.RemoveClient(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		// Each manager field is filled by MapProvider from the provider passed in. ProviderRemoved
		// is empty, so these references stay set after a provider goes away.
		newProvider.MapProvider(ref _saveManager);
		newProvider.MapProvider(ref _playerManager);
		newProvider.MapProvider(ref _screenManager);
		newProvider.MapProvider(ref _cardManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
	}

	/// <summary>
	/// Always reports the input as handled, after base handling. Only a Close or Escape that came
	/// from the close button also cancels the pending input field and dropdown.
	/// </summary>
	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
		if (triggeredMappingID == InputManager.Controls.Close || triggeredMappingID == InputManager.Controls.Escape)
		{
			if (triggeredUI is GameUISelectableButton gameUISelectableButton && (UnityEngine.Object)gameUISelectableButton == (UnityEngine.Object)_closeButton)
			{
				_dialogInputField.Cancel();
				_dialogDropdown.Cancel();
			}
		}
		return true;
	}

	/// <summary>
	/// Empties the deck first, so the result is one copy of each non-null card data rather than the
	/// old deck plus everything.
	/// </summary>
	public void ActionAddAllCards()
	{
		_saveManager.RemoveCardsFromDeck();
		for (int i = 0; i < _allGameData.GetNumCardDatas(); i++)
		{
			CardData cardData = _allGameData.GetCardData(i);
			if (cardData != null)
			{
				_saveManager.AddCardToDeck(cardData, null, true, false, false, true, true);
			}
		}
	}

	public void ActionAddCard()
	{
		// The card asset is loaded through a loading-screen spinner task before it is added. The
		// dropdown hides whether or not the selection matched a card.
		_dialogDropdown.Setup(CardNames, () => {
			CardData cardData = FindSelectedCardData();
			if (cardData != null)
			{
				LoadingScreen.AddTask(new LoadAdditionalCards(cardData, true, LoadingScreen.DisplayStyle.Spinner, () => {
					_saveManager.AddCardToDeck(cardData, null, true, false, true, true, true);
				}));
			}
			_dialogDropdown.Hide();
		});
		_dialogDropdown.Show();
	}

	public void ActionAddCardToHand()
	{
		_dialogDropdown.Setup(CardNames, () => {
			CardData cardData = FindSelectedCardData();
			if (cardData != null)
            {
				LoadingScreen.AddTask(new LoadAdditionalCards(cardData, true, LoadingScreen.DisplayStyle.Spinner, () => {
					// AddCardToDeck returns the new card's state, which is then drawn straight
					// into the hand.
					CardState card = _saveManager.AddCardToDeck(cardData, null, true, false, true, true, true);
					_saveManager.DrawSpecificCard(card);
				}));
			}
			_dialogDropdown.Hide();
		});
		_dialogDropdown.Show();
	}

	public void ActionAddRelic()
    {
		_dialogDropdown.Setup(BlessingNames, () => {
			string name = _dialogDropdown.GetCurrentOption();
			// Matches by display name and stops at the first hit, so with duplicate names only the
			// earliest blessing is granted. No match grants nothing.
			foreach (CollectableRelicData blessing in _allGameData.GetAllCollectableRelicData())
			{
				if (blessing?.GetName() == name)
				{
					// A fresh reward object is created for each grant, and it grants the relic
					// through the same path as a normal reward.
					RelicRewardData rewardData = ScriptableObject.CreateInstance<RelicRewardData>();
					rewardData.SetRelicData(blessing);
					rewardData.GrantReward(
						new GrantableRewardData.GrantParams()
						{
							saveManager = _saveManager,
							playerManager = _playerManager,
							screenManager = _screenManager
						}
					);
					break;
				}
			}
			_dialogDropdown.Hide();
		});
		_dialogDropdown.Show();
	}

	public void ActionAddEnhancer()
	{
		_dialogDropdown.Setup(EnhancerNames, () => {
			string name = _dialogDropdown.GetCurrentOption();
			foreach (EnhancerData enhancer in _allGameData.GetAllEnhancerData())
			{
				// Same first-match-by-name rule as the blessing search. Null entries are skipped
				// by the null-conditional.
				if (enhancer?.GetName() == name)
				{
					EnhancerRewardData rewardData = ScriptableObject.CreateInstance<EnhancerRewardData>();
					rewardData.SetEnhancerData(enhancer);
					rewardData.GrantReward(
						new GrantableRewardData.GrantParams()
						{
							saveManager = _saveManager,
							playerManager = _playerManager,
							screenManager = _screenManager
						}
					);
					break;
				}
			}
			_dialogDropdown.Hide();
		});
		_dialogDropdown.Show();
	}

	public void ActionClearAllCards()
	{
		_saveManager.RemoveCardsFromDeck();
	}

	public void ActionClearAllRelics()
	{
		_saveManager.RemoveAllRelics();
	}

	/// <summary>
	/// Returns null for a null or empty selection, or when no card name matches. Otherwise it
	/// returns the first card in data order whose name equals the selection.
	/// </summary>
	private CardData FindSelectedCardData()
	{
		string selection = _dialogDropdown.GetCurrentOption();
		if (selection.IsNullOrEmpty())
		{
			return null;
		}
		for (int i = 0; i < _allGameData.GetNumCardDatas(); i++)
		{
			CardData card = _allGameData.GetCardData(i);
			if (card != null && card.GetName() == selection)
            {
				return card;
            }
		}
		return null;
	}
}
