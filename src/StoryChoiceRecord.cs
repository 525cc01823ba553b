/*
 * Records which ink choices have been seen, by choice id. Marking a choice twice keeps a single
 * entry, so lookups stay simple membership checks.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;

[Serializable]
public class StoryChoiceRecord
{
	public List<int> seenChoices;

	public StoryChoiceRecord()
	{
		seenChoices = new List<int>();
	}

	public void SetStoryChoiceSeen(Choice choice)
	{
		int choiceIndex = choice.id;
		if (!seenChoices.Contains(choiceIndex))
		{
			seenChoices.Add(choiceIndex);
		}
	}

	public bool GetStoryChoiceSeen(Choice choice)
	{
		return seenChoices.Contains(choice.id);
	}
}
