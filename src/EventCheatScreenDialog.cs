/*
 * Debug dialog that lists story events by knot name in a dropdown and opens the chosen one on the
 * story event screen. It also queues that event's follow-ups in the save data.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine; 

public class EventCheatScreenDialog : ScreenDialog, IClient
{
	[SerializeField]
	private StoryEventPoolData _eventData;

	[SerializeField]
	private ScreenDialogDropdown _dialogDropdown;

	private SaveManager _saveManager;
	private ScreenManager _screenManager;

	private List<string> eventNames;

	private void Start()
	{
		DepInjector.AddClient(this);
		_dialogDropdown.Hide();

		// Store string names of events into list
		eventNames = new List<string>(_eventData.GetNumStories());
		for (int i = 0; i < _eventData.GetNumStories(); i++)
		{
			StoryEventData eventData = _eventData.GetStory(i);

			if (eventData != null)
			{
				eventNames.Add(eventData.KnotName);
			}
		}

		eventNames.Sort();
	}

	private void OnDestroy()
	{
		DepInjector.RemoveClient(this);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// This always returns true, whatever the base class returns, so input reaching this dialog
		// counts as handled.
		base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

		if (triggeredMappingID == InputManager.Controls.Close || triggeredMappingID == InputManager.Controls.Escape)
		{
			// Close or escape cancels the dropdown only when the input came from the close button.
			if (triggeredUI as GameUISelectableButton == _closeButton)
			{
				_dialogDropdown.Cancel();
			}
		}

		return true;
	}

	public void ActionStartEvent()
	{
		// The confirm callback resolves the chosen name back to its story. Whether or not one is
		// found, the dropdown is hidden afterwards.
		_dialogDropdown.Setup(eventNames, () =>
		{
			StoryEventData eventData = FindSelectedEventData();
			if (eventData != null)
			{
				_screenManager.ShowScreen(ScreenName.StoryEvent, (screen) =>
				{
					StoryEventScreen eventScreen = screen as StoryEventScreen;
					eventScreen.SetupStory(eventData);

					// Mark the next event for display
					_saveManager.QueueFollowupEvents(eventData);
				});
			}

			_dialogDropdown.Hide();
		});

		_dialogDropdown.Show();
	}

	/// <summary>
	/// This searches the pool in order and returns the first story whose knot name matches the
	/// chosen option, or null. With duplicate names the first one wins.
	/// </summary>
	private StoryEventData FindSelectedEventData()
	{
		string currentOption = _dialogDropdown.GetCurrentOption();

		for (int i = 0; i < _eventData.GetNumStories(); i++)
		{
			StoryEventData eventData = _eventData.GetStory(i);
			if (eventData != null && eventData.KnotName == currentOption)
			{
				return eventData;
			}
		}
		return null;
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref _saveManager);
		DepInjector.MapProvider(newProvider, ref _screenManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider) { }

	public void ProviderRemoved(IProvider removeProvider)
	{
	}
}
