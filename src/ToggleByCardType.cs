/*
 * Activates its game object only when the given card type is in its configured list, and
 * deactivates it otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToggleByCardType : MonoBehaviour
{
    [SerializeField]
    private List<CardType> showForCardTypes;

    public void SetCardType(CardType type)
    {
        gameObject.SetActive(showForCardTypes.Contains(type));
    }
}
