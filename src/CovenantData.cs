/*
 * Defines a covenant relic asset. An ascensionLevel from 0 to 25 marks it as an ascension covenant
 * when it is above zero. It also carries an unlock level, text color, slice sprite and an optional
 * Hellforged description key, and it turns notifications off.
 */
using UnityEngine;

public sealed class CovenantData : RelicData {
    [SerializeField]                              private Color  textColor = Color.white;
    [SerializeField, Tooltip("They must have won a run with this many covenants in order to unlock this one. 0 is unlocked when they first win a run.")]
    private        int    unlockLevel;
    [SerializeField]                              private Sprite sliceSprite;
    [SerializeField, Range(0, 25)]                private int    ascensionLevel;
    [SerializeField]                              private string hellforgedDescriptionKey;

    public int GetUnlockLevel() {
        return unlockLevel;
    }

    public Sprite GetSliceSprite() {
        return sliceSprite;
    }

    public Color GetTextColor() {
        return textColor;
    }

    public bool IsAscension {
        get {
            // Level 0 covenants are not ascension covenants, and the multi-covenant tooltip skips
            // them.
            return ascensionLevel > 0;
        }
    }

    public int AscensionLevel {
        get {
            return ascensionLevel;
        }
    }

    public string HellforgedDescriptionKey {
        get {
            return hellforgedDescriptionKey;
        }
    }

    public override bool CanShowNotifications {
        get {
            return false;
        }
    }
}
