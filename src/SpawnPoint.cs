using UnityEngine;
using System;


public class SpawnPoint
{
    protected Vector3 position;
    private CharacterState characterState;
    private RoomState roomState;
    private int indexInRoom;

	/// <summary>
	/// Defaults to an unbounded range, so IsPointInXRange accepts any x until a range is set
	/// through the positioning constructor.
	/// </summary>
	public Vector2 PositionalRange { get; private set; } = new Vector2(float.NegativeInfinity, float.PositiveInfinity);
	
	/// <summary>
	/// Returns a deep copy of the given SpawnPoint. Required for spawn previewing.
	/// </summary>
	/// <returns>A deep copy of the given SpawnPoint.</returns>
	public SpawnPoint DeepCopy() =>
		new SpawnPoint {
			position = position,
			characterState = characterState,
			roomState = roomState,
			indexInRoom = indexInRoom,
			PositionalRange = PositionalRange
		};
	
	/// <summary>
	/// Sorts the two ends so a range given right-to-left still tests and clamps correctly, e.g. (5,
	/// -3) becomes (-3, 5).
	/// </summary>
	private Vector2 NormalizedRange 
	{
		get 
		{
			float min = Mathf.Min(PositionalRange.x, PositionalRange.y);
			float max = Mathf.Max(PositionalRange.x, PositionalRange.y);
			return new Vector2(min, max);
		}
	}

    public virtual bool IsOutsideTrain => false;

    public virtual RoomState GetRoomOwner()
    {
        return this.roomState;
    }

    public int GetIndexInRoom()
    {
        return this.indexInRoom;
    }

    public virtual Transform GetParent()
    {
        return this.roomState.transform;
    }

    public CharacterState GetCharacterState()
    {
        return this.characterState;
    }

    // note: the LocalPosition is in relation to 0,0,0, but the room provides an offset
    public virtual Vector3 GetPosition()
    {
        return roomState.GetRootPosition() + GetLocalPosition();
    }
    public Vector3 GetLocalPosition()
    {
        return position;
    }

    public bool IsPointInXRange(Vector2 pos)
    {
        return IsPointInXRange(pos.x);
    }

    public bool IsPointInXRange(float x)
    {
        return (x >= NormalizedRange.x && x <= NormalizedRange.y);
    }
    
    /// <summary>
    /// Gets the X position for a spawn point in a positional range
    /// where capacity wants to spawn the party at Index.
    /// </summary>
    /// <para>
    /// So, here's the deal; we want spawn points to be distributed
    /// evenly enough, a party of 4 should look normal, they should be
    /// distributed the same when they get to a crusier (6) or trireme
    /// (3), and the infirmary (2) should... yaknow... 
    /// look... kinda like the others. Math ahead to be sure, but
    /// just know the expected situations here as you read. It'll all
    /// make sense then.
    /// </para>
    /// The situations is that we need precision for 1-3, 
    /// because party distributions are either
    /// one, two or three in most cases. So handle that first then
    /// we know we are encounter/crusier and can evenly place them
    /// at 4,5,6 without issue.
    private float GetSpawnXPosition(Vector2 range, int capacity, int index)
    {
        var totalWidth = range.y - range.x;
        // Capacity 1 or less gives a zero segment width, so a single unit stays at the centre
        // default.
        var segmentWidth = capacity > 1 ? (totalWidth / (capacity - 1)) : 0;

        var setX = range.x + totalWidth / 2;   // defaults to center

        // Four or more units are spread evenly from end to end, e.g. range (0, 6) with capacity 4
        // gives x = 0, 2, 4, 6.
        if (capacity > 3) {  
            setX = range.x + (index * segmentWidth);
        }
        else if (capacity == 3) {
            // Three units use a centred span of 85% of the width with half-segment steps, e.g.
            // width 10 gives x = 0.75, 5, 9.25 for indices 0 to 2.
            segmentWidth = totalWidth * 0.85f;
            setX = range.x + (totalWidth - segmentWidth) / 2 + (index * segmentWidth / 2);
        }
        else if (capacity == 2) {
            // Two units sit on a centred span of 55% of the width, e.g. width 10 gives x = 2.25
            // and 7.75.
            segmentWidth = totalWidth * 0.55f;
            setX = range.x + (totalWidth - segmentWidth) / 2 + (index * segmentWidth);
        }

        // Clamping keeps an index beyond capacity inside the range; on the unbounded default range
        // it has no effect.
        setX = Mathf.Clamp(setX, NormalizedRange.x, NormalizedRange.y);
        
        return setX;
    }

    public SpawnPoint()
    {
    }

    public SpawnPoint(Vector2 range, int total, int index, float y, float z)
    {
        PositionalRange = range;
        
        // calculate the x position based on the indexed position
        float setX = GetSpawnXPosition(PositionalRange, total, index);

        
        SetLocalPosition (setX, y, z);
    }
    
    /// <summary>
    /// Update the spawn point local position based on number
    /// of entities to spawn it
    /// </summary>
    public void SetLocationFromUnitCount(int unitCount, int index) {
        Vector3 pos = GetLocalPosition();
        // Only x is recomputed; y and z keep the values set at construction.
        pos.x = GetSpawnXPosition(PositionalRange, unitCount, index);
        SetLocalPosition(pos);
    }

    public void SetRoomOwner(RoomState setRoomOwner, int setIndexInRoom)
    {
        this.roomState = setRoomOwner;
        this.indexInRoom = setIndexInRoom;
    }

    public void SetCharacterState(CharacterState setCharacterState)
    {
        this.characterState = setCharacterState;
    }

    protected void SetLocalPosition(Vector3 v)
    {
        this.position = v;
    }

    protected void SetLocalPosition(float x, float y, float z)
    {
        this.position.x = x;
        this.position.y = y;
        this.position.z = z;
    }

    public override string ToString()
    {
        // 88 is printed when no room owner has been set yet.
        return String.Format("({0},{1})", this.roomState?.GetRoomIndex() ?? 88, this.indexInRoom);
    }
}
