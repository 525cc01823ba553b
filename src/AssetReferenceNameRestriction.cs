/*
 * Attribute that takes allowed label strings, but its constructor keeps none of them.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class AssetReferenceNameRestriction : Attribute
{
    public AssetReferenceNameRestriction(params string[] allowedLabels)
    {
        
    }
}
