/*
 * Stores card-hand layout values for each hand size as a Unity asset and serves them by hand size.
 * Each lookup walks the serialized list and uses the first entry whose size matches, so a later
 * entry with the same size is ignored. When no size matches, the Try methods return false and the
 * offset getters return 0. Per-card offsets also fall back to 0, with a logged warning, when the
 * card index is outside that entry's list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "HandUITransformData", menuName = "Hades/HandUITransformData", order = 2401)]
public class HandUITransformData : ScriptableObject
{
    /// <summary>
    /// Set in the inspector; the order matters because every lookup stops at the first matching
    /// handSize.
    /// </summary>
    [SerializeField]
    List<HandTransformData> handTransformDatas;

    public bool TryGetHandWidth(uint handSize, out float handWidth)
    {
        foreach (var data in handTransformDatas)
        {
            if (data.GetHandSize() == handSize)
            {
                handWidth = data.GetHandWidth();
                return true;
            }
        }

        // With no matching size, the width is set to -1 and false is returned, so callers should
        // check the bool rather than the value.
        handWidth = -1f;
        return false;
    }

    public bool TryGetHighlightSpread(uint handSize, out float highlightedSpread, out float highlightSpreadDecay)
    {
        foreach (var data in handTransformDatas)
        {
            if (data.GetHandSize() == handSize)
            {
                highlightedSpread = data.GetHighlightedCardSpread();
                highlightSpreadDecay = data.GetHighlightedCardSpreadDecay();
                return true;
            }
        }

        // Both outputs are zeroed on a miss so the out parameters are assigned on every path.
        highlightedSpread = 0f;
        highlightSpreadDecay = 0f;
        return false;
    }

    public float GetCardRotationOffset(uint handSize, int cardIndex)
    {
        foreach (var data in handTransformDatas)
        {
            if (data.GetHandSize() == handSize)
            {
                return data.GetCardRotationOffset(cardIndex);
            }
        }

        // An unknown hand size gives 0, which looks the same as a configured zero offset, and no
        // warning is logged here.
        return 0f;
    }

    public float GetCardYPositionOffset(uint handSize, int cardIndex)
    {
        foreach (var data in handTransformDatas)
        {
            if (data.GetHandSize() == handSize)
            {
                return data.GetCardYPositionOffset(cardIndex);
            }
        }

        return 0f;
    }
}

[System.Serializable]
public class HandTransformData
{
    [SerializeField]
    uint handSize;
    [SerializeField]
    float handWidth;
    [SerializeField]
    float highlightedCardSpread;
    [SerializeField]
    float highlightedCardSpreadDecay;
    [SerializeField]
    List<float> cardRotationOffset = new List<float>();
    [SerializeField]
    List<float> cardYPositionOffset = new List<float>();

    public uint GetHandSize()
    {
        return handSize;
    }

    public float GetHandWidth()
    {
        return handWidth;
    }

    public float GetHighlightedCardSpread()
    {
        return highlightedCardSpread;
    }

    public float GetHighlightedCardSpreadDecay()
    {
        return highlightedCardSpreadDecay;
    }

    public float GetCardRotationOffset(int cardIndex)
    {
        // With three entries, index 3 or -1 fails this check, logs a warning and returns 0 instead
        // of throwing.
        if (cardIndex >= 0 && cardIndex < cardRotationOffset.Count)
        {
            return cardRotationOffset[cardIndex];
        }
        else
        {
            LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, $"Invalid index for accesing card rotation for hand of size {handSize}");
        }

        return 0f;
    }

    public float GetCardYPositionOffset(int cardIndex)
    {
        if (cardIndex >= 0 && cardIndex < cardYPositionOffset.Count)
        {
            return cardYPositionOffset[cardIndex];
        }
        else
        {
            LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, $"Invalid index for accesing card position for hand of size {handSize}");
        }

        return 0f;
    }
}
