/*
 * Picks a random localized chatter line for a character, by category (added, attacking, slayed,
 * idle) or by trigger. Each category merges this asset's entries with the same category on an
 * optional base asset, so shared lines can sit on one base asset. Only that direct base is read; a
 * base's own baseData is never followed. The Has methods let callers check that a category has
 * lines before asking for one. Every getter ends in GetRandomExpression, which returns an empty
 * string when both lists are empty.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

[CreateAssetMenu (fileName = "CharacterChatterData", menuName = "Hades/CharacterChatter", order = 2111)]
public class CharacterChatterData : ScriptableObject
{
	#region Inner classes, Structs, and Enums

	/// <summary>
	/// Values are explicit; the gender field defaults to 0, which is Neutral.
	/// </summary>
	public enum Gender
	{
		Neutral = 0,
		Male = 1,
		Female = 2
	}

	[System.Serializable]
	public class ChatterExpressionData
    {
		/// <summary>
		/// Holds a localization key rather than text; GetRandomExpression localizes it only after
		/// it is picked.
		/// </summary>
		[SerializeField, LocalizedTextKey(false)] public string locKey = null;
	}

	[System.Serializable]
	public class TriggerChatterExpressionData : ChatterExpressionData
    {
		/// <summary>
		/// Used by GetRandomTriggerExpression to filter entries down to the trigger being asked
		/// for.
		/// </summary>
		[SerializeField] public CharacterTriggerData.Trigger trigger = default;
	}

	#endregion

	#region Fields

	/// <summary>
	/// Optional asset whose lists are added to this asset's lists; Unity's object truth test below
	/// also treats a destroyed asset as absent.
	/// </summary>
	[SerializeField] private CharacterChatterData			baseData							= null;
	[SerializeField] private Gender							gender								= 0;
	[SerializeField] private List<ChatterExpressionData>	characterAddedExpressions			= null;
    [SerializeField] private List<ChatterExpressionData>	characterAttackingExpressions		= null;
    [SerializeField] private List<ChatterExpressionData>	characterSlayedExpressions			= null;
    [SerializeField] private List<ChatterExpressionData>	characterIdleExpressions			= null;
	[SerializeField] private List<TriggerChatterExpressionData>	characterTriggerExpressions	= null;

    #endregion

    #region Public Functions

    public Gender GetGender()
    {
		return gender;
    }
    /// <summary>
    /// Gives the same answer as HasChatterData with CharacterIdle: true when either this asset or
    /// the base has at least one idle entry.
    /// </summary>
    public bool HasIdleExpressions()
    {
        return (characterIdleExpressions != null && characterIdleExpressions.Count > 0) ||
               (baseData != null && baseData.characterIdleExpressions != null && baseData.characterIdleExpressions.Count > 0);
    }

    public string GetCharacterAddedExpression()
	{
		var baseIdleExpression = baseData ? baseData.characterAddedExpressions : null;
		return this.GetRandomExpression(characterAddedExpressions, baseIdleExpression);
	}

	public string GetCharacterAttackingExpression()
	{
		var baseIdleExpression = baseData ? baseData.characterAttackingExpressions : null;
		return this.GetRandomExpression(characterAttackingExpressions, baseIdleExpression);
	}

	public string GetCharacterSlayedExpression()
	{
		var baseIdleExpression = baseData ? baseData.characterSlayedExpressions : null;
		return this.GetRandomExpression(characterSlayedExpressions, baseIdleExpression);
	} 

	public string GetCharacterIdleExpression()
	{
		var baseIdleExpression = baseData ? baseData.characterIdleExpressions : null;
        return this.GetRandomExpression(characterIdleExpressions, baseIdleExpression);
	}

	public string GetCharacterTriggerExpression(CharacterTriggerData.Trigger trigger)
    {
		return GetRandomTriggerExpression(trigger);
    }

	/// <summary>
	/// For CharacterTrigger this reports whether any trigger entry exists, whichever trigger it is
	/// for, so a later GetCharacterTriggerExpression for a given trigger can still return an empty
	/// string. Any other value falls through to false.
	/// </summary>
	public bool HasChatterData(ChatterExpressionType chatterType)
	{
		switch(chatterType)
		{
			case ChatterExpressionType.CharacterAdded:
            {
				var baseDataAdditions = baseData ? baseData.characterAddedExpressions : null;
				return HasChatterExpressions(characterAddedExpressions, baseDataAdditions);
			}
			case ChatterExpressionType.CharacterAttacking:
            {
				var baseDataAttacking = baseData ? baseData.characterAttackingExpressions : null;
				return HasChatterExpressions(characterAttackingExpressions, baseDataAttacking );
            }
			case ChatterExpressionType.CharacterIdle:
            {
				var baseDataIdle = baseData ? baseData.characterIdleExpressions : null;
				return HasChatterExpressions(characterIdleExpressions, baseDataIdle);
			}
			case ChatterExpressionType.CharacterSlayed:
            {
				var baseDataSlayed = baseData ? baseData.characterSlayedExpressions : null;
				return HasChatterExpressions(characterSlayedExpressions, baseDataSlayed);
			}
            case ChatterExpressionType.CharacterTrigger:
            {
				var baseTriggerChatter = baseData ? baseData.characterTriggerExpressions : null;
				return HasChatterExpressions(characterTriggerExpressions, baseTriggerChatter);
			}
		}
		return false;
	}

    #endregion

    #region Private Functions

	/// <summary>
	/// A list counts as having lines when it is non-null and non-empty; either list is enough.
	/// </summary>
	private bool HasChatterExpressions(List<ChatterExpressionData> chatterData, List<ChatterExpressionData> baseData)
	{
		if(chatterData != null && chatterData.Count > 0)
        {
			return true;
        }
		if(baseData != null && baseData.Count > 0)
        {
			return true;
        }
		return false;
	}

	/// <summary>
	/// Same check as the overload above, for the trigger entry type, which cannot be passed as a
	/// list of the base type.
	/// </summary>
	private bool HasChatterExpressions(List<TriggerChatterExpressionData> chatterData, List<TriggerChatterExpressionData> baseData)
	{
		if(chatterData != null && chatterData.Count > 0)
		{
			return true;
		}
		if(baseData != null && baseData.Count > 0)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Treats the two lists as one list laid end to end and draws one index over the combined
    /// count. For example, with 3 own entries and 2 base entries the range covers 5 slots; an index
    /// of 4 is not below 3, so it becomes 4 - 3 = 1 and picks the base list's second entry.
    /// </summary>
    private string GetRandomExpression(List<ChatterExpressionData> data, List<ChatterExpressionData> baseDataChatter)
    {
		//****************************************************************
		// Add base expressions and chatter sets together.
		//****************************************************************
        if ((data == null || data.Count == 0) &&
			(baseDataChatter == null || baseDataChatter.Count == 0))
        {
			return string.Empty;
        }

		int dataCountChatter = 0;
		if(data != null)
        {
			dataCountChatter += data.Count;
        }
		if(baseDataChatter != null)
        {
			dataCountChatter += baseDataChatter.Count;
        }

		int randIdx = RandomManager.Range(0, dataCountChatter, RngId.Chatter);

		string locKey = null;
		// An empty but non-null own list still takes this branch; the comparison with a count of 0
		// sends every index to the base list.
		if(data != null && baseDataChatter != null)
        {
			if(randIdx < data.Count)
			{
				locKey = data[randIdx].locKey;
			}
			else
			{
				randIdx -= data.Count;
				locKey = baseDataChatter[randIdx].locKey;
			}
        }
		else
        {
			// Only one list is non-null here, and the early return guarantees that it has entries.
			if(data != null)
            {
				locKey = data[randIdx].locKey;
            }
			else
            {
				locKey = baseDataChatter[randIdx].locKey;
			}
		}

		return locKey.Localize();
    }

	/// <summary>
	/// Copies the matching trigger entries from this asset, then from the base, into one new list.
	/// That list goes in as the own list with no base, so the draw is even across all matches; no
	/// match gives an empty string.
	/// </summary>
	private string GetRandomTriggerExpression(CharacterTriggerData.Trigger trigger)
    {
		List<ChatterExpressionData> combinedExpressions = new List<ChatterExpressionData>();

		foreach(var expression in characterTriggerExpressions)
        {
			if(expression.trigger == trigger)
            {
				combinedExpressions.Add(expression);
            }
        }

		if(baseData != null)
		{
			foreach(var expression in baseData.characterTriggerExpressions)
			{
				if(expression.trigger == trigger)
				{
					combinedExpressions.Add(expression);
				}
			}
		}

		return GetRandomExpression(combinedExpressions, null);
    }

    #endregion
}
