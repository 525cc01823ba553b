/*
 * Provides a Texture2D through GetQueryableSprite.
 */
using UnityEngine;

public interface ISpriteQueryable
{
    Texture2D GetQueryableSprite();
}
