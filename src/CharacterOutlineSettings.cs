/*
 * Holds the editor-set defaults for generating character outlines. These are the pixel thickness
 * to optimize for, the alpha cutoff that separates character pixels from empty ones, and the
 * pixel-edge count below which small outline loops are removed. All three are read-only through
 * getters, and the tooltip notes that the alpha boundary can be overridden per
 * CharacterOutlineData.
 */
using UnityEngine;

// CharacterOutlineSettings is the configuration used for creating character outlines
[CreateAssetMenu(fileName = "CharacterOutlineSettings", menuName = "Hades/CharacterOutlineSettings", order = 2508)]
public class CharacterOutlineSettings : ScriptableObject
{
    [SerializeField]
    [Tooltip("Generate outlines to be optimized for this number of pixels of thickness.")]
    private float outlineThickness = 7.0f;

    [SerializeField]
    [Tooltip("Which pixels are the character vs which are empty space.  This can be overridden by each CharacterOutlineData.")]
    private float alphaBoundaryDefault = 0.2f;
    
    [SerializeField]
    [Tooltip("Remove small outline loops around a few pixels.  How many pixel edges is too small.")]
    private int minNumPixelEdges = 7;
    
    public float OutlineThickness
    {
	    get { return outlineThickness; }
    }
    
    public float AlphaBoundaryDefault
    {
	    get { return alphaBoundaryDefault; }
    }
    
    public int MinNumPixelEdges
    {
	    get { return minNumPixelEdges; }
    }
}
