/*
 * Stores the outline generated from a character texture as an asset. Create makes the instance
 * with only its source texture, then SetData fills in the generated outline texture, the
 * per-segment data texture and their matching scalars. The data texture packs nine values per
 * outline segment, row by row, and GetDataPixelPos finds the pixel for any one of them. The last
 * segment index of each circuit is also exposed as a fixed sixteen-float array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterOutlineData : ScriptableObject
{
	public const int VERSION = 1;
	
	public const int MAX_NUM_CIRCUITS = 16;
	
	public const float DATA_TEX_ANGLE_RANGE = 3.142f;
	public const int DATA_TEX_WIDTH = 512;
	
	/// <summary>
	/// Each member's integer value is its pixel offset within a segment's block, so the member
	/// order fixes the texture layout and the member count must match NUM_DATA_PIXELS_PER_SEGMENT.
	/// </summary>
	public enum DataTextureLayout
	{
		DistToBeg,
		AngBeg,
		AngDist,
		ArcDist,
		BegPtX,
		BegPtY,
		SegDist,
		NormalX,
		NormalY
	}

	/// <summary>
	/// Equals the number of DataTextureLayout members; GetDataPixelPos multiplies the segment index
	/// by it.
	/// </summary>
	public const int NUM_DATA_PIXELS_PER_SEGMENT = 9;
	
	
	// DATA
	[SerializeField]
	private bool overrideAlphaBoundary = false;

	/// <summary>
	/// Read together with overrideAlphaBoundary; the getters expose both and leave the choice
	/// between them to the caller.
	/// </summary>
	[SerializeField]
	[Tooltip("Which pixels are the character vs which are empty space.  This can be overridden by each CharacterOutlineData.")]
	private float alphaBoundary;

	[SerializeField]
	private bool overrideMinNumPixelEdges = false;
	
	[SerializeField]
	[Tooltip("Remove small outline loops around a few pixels.  How many pixel edges is too small.")]
	private int minNumPixelEdges;
	
	[SerializeField]
	private Texture2D characterTexture;

	[SerializeField]
	private Texture2D outlineTexture;
	
	[SerializeField]
	private Texture2D dataTexture;
	
	[SerializeField]
	private Vector2 quadScale;

	[SerializeField]
	private float generatedThickness;

	[SerializeField]
	private float distSoFarRange;

    /// <summary>
    /// One entry per circuit holding the index of its last segment; it is a copy of the list passed
    /// to SetData.
    /// </summary>
    [SerializeField]
    private int[] circuitLastSegIdx;
    

    [SerializeField]
    private int version;
    
    
    // ACCESSORS
    public Texture2D CharacterTexture
    {
	    get { return characterTexture; }
    }
    
    public Texture2D OutlineTexture
    {
	    get { return outlineTexture; }
    }
    
    public Texture2D DataTexture
    {
	    get { return dataTexture; }
    }

    public bool OverrideAlphaBoundary
    {
	    get { return overrideAlphaBoundary; }
    }
    
    public float AlphaBoundary
    {
	    get { return alphaBoundary; }
    }
    
    public bool OverrideMinNumPixelEdges
    {
	    get { return overrideMinNumPixelEdges; }
    }

    public int MinNumPixelEdges
    {
	    get { return minNumPixelEdges; }
    }
    
    public Vector2 QuadScale
    {
	    get { return quadScale; }
    }
    
    public float GeneratedThickness
    {
	    get { return generatedThickness; }
    }
    
    public float DistSoFarRange
    {
	    get { return distSoFarRange; }
    }
    
    public int[] CircuitLastSegIdx
    {
	    get { return circuitLastSegIdx; }
    }
    
    public int Version
    {
	    get { return version; }
    }
    
    // METHODS
    public static CharacterOutlineData Create(Texture2D characterTexture)
    {
	    // Only the source texture is set here; the generated fields keep their defaults until
	    // SetData is called.
	    var outlineProcessor = CreateInstance<CharacterOutlineData>();
	    outlineProcessor.characterTexture = characterTexture;
	    return outlineProcessor;
    }

    /// <summary>
    /// Replaces every generated field at once; ToArray copies the list, so later changes to the
    /// caller's list do not reach this asset.
    /// </summary>
    public void SetData(int version, Texture2D outlineTexture, Texture2D dataTexture, Vector2 quadScale, float generatedThickness, float distSoFarRange, List<int> circuitLastSegIdx)
    {
	    this.version = version;
	    this.outlineTexture = outlineTexture;
	    this.dataTexture = dataTexture;
	    this.quadScale = quadScale;
	    this.generatedThickness = generatedThickness;
	    this.distSoFarRange = distSoFarRange;
	    this.circuitLastSegIdx = circuitLastSegIdx.ToArray();
    }
    
    public int GetCircuitLastSegIdxFloatArrayLength()
    {
	    // Caps the count at MAX_NUM_CIRCUITS: 20 circuits give 16, and 3 circuits give 3.
	    return Math.Min(circuitLastSegIdx.Length, MAX_NUM_CIRCUITS);
    }

    public float[] GetCircuitLastSegIdxFloatArray()
    {
	    // Always sixteen long: slots past the stored circuit count stay 0, and circuits beyond the
	    // sixteenth are dropped.
	    var circuitListLastSegIdxFloatArray = new float[MAX_NUM_CIRCUITS];
	    
	    var endIdx = GetCircuitLastSegIdxFloatArrayLength();
	    
	    for (var i = 0; i < endIdx; ++i)
	    {
		    circuitListLastSegIdxFloatArray[i] = circuitLastSegIdx[i];
	    }

	    return circuitListLastSegIdxFloatArray;
    }
    
    public static Vector2Int GetDataPixelPos(int segIdx, DataTextureLayout segElem)
    {
	    // Segments are stored one after another, nine pixels each, wrapping to the next row every
	    // 512 pixels. For example, segment 60 with NormalY (8) gives index 548, so x = 36 and y =
	    // 1.
	    var dataIdx = segIdx * NUM_DATA_PIXELS_PER_SEGMENT + (int)segElem;
    			
	    var x = dataIdx % DATA_TEX_WIDTH;
	    var y = dataIdx / DATA_TEX_WIDTH;

	    return new Vector2Int(x, y);
    }
}
