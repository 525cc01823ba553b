/*
 * Pairs a function that picks the pile a card returns to from stand-by with an optional coroutine
 * to run after the return. GetReturnLocation calls the function on each request, and OnReturned
 * yields the coroutine if one was given, otherwise ending at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class RemoveFromStandByCondition
{
    public delegate IEnumerator OnReturnEnumerator(CardState cardState, CardPile cardPile, CharacterState characterState);
    Func<CardPile> conditionFunction;
    OnReturnEnumerator onReturnEnumerator;

    public RemoveFromStandByCondition(Func<CardPile> conditionFunc = null, OnReturnEnumerator onReturnEnumerator=null)
    {
        this.conditionFunction = conditionFunc;
        this.onReturnEnumerator = onReturnEnumerator;
    }

    public CardPile GetReturnLocation()
    {
        // With the default null conditionFunc, this call throws a NullReferenceException.
        return conditionFunction();
    }

    public IEnumerator OnReturned(CardState card, CardPile returnedLocation, CharacterState characterState)
    {
        if (onReturnEnumerator != null)
        {
            yield return onReturnEnumerator(card, returnedLocation, characterState);
        }
    }
}
