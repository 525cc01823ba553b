using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A group of spawn points that are associated with a room.
/// </summary>
public sealed class SpawnPointGroup
{
	public const int MinCapacity = 1;
	public const int MaxCapacity = 30;
	public const int HideUIAtCapacity = 6;

	public enum CapacityAdjustmentError
	{
		None, 
		MinBounds, 
		MaxBounds
	}

	#region Internal Data

	/// <summary>
	/// Counts only the points inside the train, so every index loop below skips outer-train points
	/// placed after them.
	/// </summary>
	private readonly int NumSpawnPoints;

	// The room containing the spawn points.
	private RoomState room;
	// e.g. the preferred positions in the room where a character might spawn.
	private List<SpawnPoint> _primarySpawnPoints;
	// Mirrors the primary spawn points, except when previewing, when
	// it reads and write-to use instead.
	private List<SpawnPoint> _temporarySpawnPoints;

	// Only Calculating turns preview mode on; Off and On turn it off.
	public bool PreviewMode { get; private set; } = false;

	// This bit is workaroundish. Primarily, don't emplace calc.
	// spawn pts lists on primary/secondary when previewing - use
	// their real spawn pts instead - we count these when calculating,
	// so previewing 4 Pyromancers is really: 4 are calc'd.
	private List<SpawnPoint> SpawnPoints 
	{ 
		get 
		{
			// During a preview, reads and writes go to deep copies so that moving a preview
			// character leaves the real points untouched.
			var ret = PreviewMode ? _temporarySpawnPoints : _primarySpawnPoints; 
			return ret;
		}
	}

	// e.g. The UI for each spawn point, transform offsets etc.
	private List<SpawnPointUI> spawnPointUIs;

	// The 'capacity' of this spawn point is such that it is
	// the 'max x units' that can be associated with it. Note
	// that the number should reflect the physical distribution
	// of walkable space in the env.
	private readonly int baseCapacity;

	private List<CharacterState> toProcessCharacters;
	// the key here is that we can stack capacity using status
	// effects to prevent spawning while still using this
	// method to return values/calculate positions etc. 
	// (same sorta deal as the healthbar adjustments for hp cap)
	private int capacityAdjustment = 0;
	#endregion


	public SpawnPointGroup(
		RoomState room,
		List<SpawnPoint> spawnPoints,
		List<SpawnPointUI> spawnPointUIs,
		int charactersPlayablePerFloor)
	{
		this.room = room;
		this.spawnPointUIs = spawnPointUIs;

		// Previewing breaks, so I'm attempting setting up a master
		// and secondary path here, since reading from master during a
		// preview makes the most logical sense (don't preview yourself
		// out of a spawn location, even though we do count them twice when
		// calculating right now).
		_primarySpawnPoints = spawnPoints;
		DeepCopyTemporarySpawnPointsList();

		// Outer-train points are left out, so they never count toward the free-slot checks or the
		// loops here.
		NumSpawnPoints = SpawnPoints.FindAll (
			point => !point.IsOutsideTrain).Count;

		// A negative per-floor value falls back to the number of in-train spawn points.
		baseCapacity = charactersPlayablePerFloor > -1 ? 
			charactersPlayablePerFloor : NumSpawnPoints;

		toProcessCharacters = new List<CharacterState>(SpawnPoints.Count);

		// The two lists are indexed in parallel everywhere, so a length mismatch is rejected at
		// construction.
		if (SpawnPoints.Count != this.spawnPointUIs.Count)
		{
			throw new ArgumentOutOfRangeException($"Spawn points [{SpawnPoints.Count}] and spawn point UIs [{this.spawnPointUIs.Count}] not same size.");
		}
	}
	
	private void DeepCopyTemporarySpawnPointsList() {
		// The list is reused, so preview copies don't allocate a new list each time; each item is
		// still copied afresh.
		_temporarySpawnPoints = _temporarySpawnPoints
			?? new List<SpawnPoint>(_primarySpawnPoints.Count);
		_temporarySpawnPoints.Clear();
		foreach (var item in _primarySpawnPoints) {
			_temporarySpawnPoints.Add(item.DeepCopy());
		}
	}

	/// <summary>
	/// Returns all CharacterStates in SpawnPoints, optionally excluding
	/// the outer train character.
	/// </summary>
	/// <returns> A list of actively associated characterstates currently spawned into SpawnPoints.</returns>
	public List<CharacterState> GetCharacters(bool includeOuterTrain = true)
	{
		// The same list instance is returned on every call, so a caller must copy it before
		// calling again.
		toProcessCharacters.Clear();
        
		foreach (var spawnPoint in this.SpawnPoints)
		{
			var character = spawnPoint.GetCharacterState();
			if (character != null)
			{
				if (includeOuterTrain || !character.IsOuterTrainBoss())
				{
					this.toProcessCharacters.Add(character);
				}
			}
		}
        
		return this.toProcessCharacters;
	}

	/// <summary>
	/// Returns the total of all size of living characters currently
	/// associated with SpawnPointsData.
	/// </summary>
	/// <returns></returns>
	public int GetRoomCapacity()
	{
		int total = 0;
		// Sums sizes instead of counting heads, so a size-2 character uses two units of capacity.
		foreach (var item in GetCharacters(false)) {
			if (item.IsAlive) {
				total += item.GetSize();
			}
		}
		return total;
	}
	
	public int GetRemainingSpawnPointCount() => Mathf.Max(NumSpawnPoints - GetCharacters(false).Count, 0);
	
	/// <summary>
	/// Applies the int change to the current adjustment pool,
	/// which adjusts this room's capacity for incoming summons and
	/// is primarily used for stopping spawning into the room status
	/// effect calcs. 
	/// </summary>
	/// <param name="amount">Should be a value between [-1..NumSpawnPoints]</param>
	public void AdjustCapacity(int amount)
	{
		capacityAdjustment += amount;
		
		// The adjustment is only floored at -baseCapacity, so the maximum capacity never drops
		// below zero; there is no upper bound.
		if (capacityAdjustment < -baseCapacity) {
			capacityAdjustment = -baseCapacity;
		}
	}
	
	public bool IsAtMaxSpawnPoints() => GetCharacters(false).Count >= NumSpawnPoints;

	
	/// <summary>
	/// Returns the 'true' capacity of this SpawnPointGroup. 
	/// I.e. char capacity (initial) + capacityAdjustment =
	/// base.
	/// </summary>
	public int GetMaxCapacity() => baseCapacity + capacityAdjustment;

	/// <summary>
	/// Uses &gt; rather than &gt;=, so filling the room exactly, e.g. 3 + 1 against a capacity of
	/// 4, is still allowed.
	/// </summary>
	public bool WillBeAtCapacity(int characterSize = 0) 
		=> GetRoomCapacity() + characterSize > baseCapacity + capacityAdjustment;

	public void GetAll(out List<SpawnPoint> spawnPoints, out List<SpawnPointUI> spawnPointUIs)
	{
		spawnPoints = this.SpawnPoints;
		spawnPointUIs = this.spawnPointUIs;
	}

	public void GetAtIndex(int index, out SpawnPoint spawnPoint, out SpawnPointUI spawnPointUI)
	{
		// Indexes at or past NumSpawnPoints, such as outer-train points, return null rather than
		// throwing.
		if (index < 0 || index >= NumSpawnPoints)
		{
			spawnPoint = null;
			spawnPointUI = null;
			return;
		}

		spawnPoint = this.SpawnPoints[index];
		spawnPointUI = this.spawnPointUIs[index];
	}

	public bool GetFirstEmpty(out SpawnPoint spawnPoint, out SpawnPointUI spawnPointUI)
	{
		for (int i = 0; i < NumSpawnPoints; i++)
		{
			if (this.SpawnPoints[i].GetCharacterState() == null)
			{
				spawnPoint = this.SpawnPoints[i];
				spawnPointUI = this.spawnPointUIs[i];
				return true;
			}
		}

		spawnPoint = null;
		spawnPointUI = null;
		return false;
	}

	public bool GetFirstFilled(out SpawnPoint spawnPoint, out SpawnPointUI spawnPointUI)
	{
		for (int i = 0; i < NumSpawnPoints; i++)
		{
			if (this.SpawnPoints[i].GetCharacterState() != null)
			{
				spawnPoint = this.SpawnPoints[i];
				spawnPointUI = this.spawnPointUIs[i];
				return true;
			}
		}

		spawnPoint = null;
		spawnPointUI = null;
		return false;
	}

	public bool GetFirstEmptyFromBack(out SpawnPoint spawnPoint, out SpawnPointUI spawnPointUI)
	{
		for (int i = NumSpawnPoints - 1; i >= 0; i--)
		{
			if (this.SpawnPoints[i].GetCharacterState() == null)
			{
				spawnPoint = this.SpawnPoints[i];
				spawnPointUI = this.spawnPointUIs[i];
				return true;
			}
		}

		spawnPoint = null;
		spawnPointUI = null;
		return false;
	}

	public bool Contains(SpawnPoint p)
	{
		// Checks both lists, so a point from the real list is still recognised while previewing.
		return this.SpawnPoints.Contains(p) || _primarySpawnPoints.Contains(p);
	}
	
	// Might be slow, for a per frame update thing, so no real
	// idea of actual effectiveness of this cache?
	List<Vector3> _cachedPositionList;
	/// <summary>
	/// Gets all spawn point local transform positions
	/// </summary>
	/// <returns>A list of the spawn point positions (local)</returns>
	public List<Vector3> GetPositions()
	{
		// The same list is returned on every call and is overwritten by the next call.
		if (_cachedPositionList == null) 
			_cachedPositionList = new List<Vector3>(SpawnPoints.Capacity);
		
		_cachedPositionList.Clear();
		foreach (var pts in SpawnPoints) {
			_cachedPositionList.Add(pts.GetLocalPosition());
		}
		return _cachedPositionList;
	}

	public Vector3 GetPositionAt(int index) => GetPositions()[index];

	public void ShiftPointOccupants(SpawnPoint point)
	{
		int ptInd = point.GetIndexInRoom();

		if (ptInd < 0) {
			return;
		}
		
		// Dev note: Don't draw loop from beginning because characters with bigger sizes at the front of the grouping would erroneously stop the loop from working. I.E. For a 7-10 end with 2wide chars, the pyro could switch with the crab, as the beginning index is set to 0.
		for (int i = NumSpawnPoints - 2; i >= ptInd; i--)
		{
			SpawnPoint sp = SpawnPoints[i];
			CharacterState c = sp.GetCharacterState();

			if (c != null && c.IsAlive && !c.IsDestroyed)
			{
				int index = i + 1;
				SpawnPoint newSp = SpawnPoints[index];
				CharacterState nextC = newSp.GetCharacterState();

				if (nextC != null && nextC.IsAlive && !nextC.IsDestroyed)
				{
					break;
				}

				c.SetSpawnPoint(newSp, false);
				sp.SetCharacterState(null);
			}
		}
	}

	public void UpdateSpawnPointPositions(int numEntities, Team.Type team, bool shouldUseSpawnColliders)
	{
		// For heroes with spawn colliders on, every in-train hitbox is turned off; only monsters
		// use the occupied-slot count.
		bool setEnemyHitboxDisabled = shouldUseSpawnColliders && team == Team.Type.Heroes;
		shouldUseSpawnColliders = shouldUseSpawnColliders && team == Team.Type.Monsters;

		int numRegularOccupied = GetCharacters(false).Count;

		int numOccupied = numRegularOccupied;
		if (shouldUseSpawnColliders)
		{
			// Mahjong (Relic), for example, uses up three spawn point colliders, in this method. Why we add one here, to preemptively open up a spawn point for the next incoming Mahjong and not obstruct it. 
			//
			// Why are we defining spawn point colliders, and not just the spawn point itself? One: Spawn points can be opened up after closure in a loop (usually just during event/tutorial types of scenarios). Two: Animations can be janky, the model needs some padding (but less than 'capacity' does).
			numOccupied++;
		}
		
		for (int i = 0; i < NumSpawnPoints; i++)
		{
			SpawnPoint currentPoint = SpawnPoints[i];
			SpawnPointUI spawnPointUI = this.spawnPointUIs[i];
			
			// update the spawn point position within the scene based on number of entities to spawn
			currentPoint.SetLocationFromUnitCount(numEntities, i);

			// no hitbox for outer train
			if (!currentPoint.IsOutsideTrain)
			{
				// Only the first numOccupied points get a hitbox, which counts the extra slot
				// opened for spawn colliders.
				if (i >= numOccupied || setEnemyHitboxDisabled)
				{
					spawnPointUI.BoxCollider.enabled = false;
				}
				else
				{
					spawnPointUI.BoxCollider.enabled = true;
				}
			}
		}

		// The UI pass is skipped only in the hero spawn-collider case, so those disabled hitboxes
		// stay off.
		if (shouldUseSpawnColliders || !setEnemyHitboxDisabled) 
		{
			UpdateSpawnPointUI(numOccupied, team);
		}
	}
	
	private void UpdateSpawnPointUI(int numOccupied, Team.Type team)
	{
		Vector2 range = _primarySpawnPoints[0].PositionalRange;
		// Splits the range plus one unit of padding evenly among the occupied slots, e.g. range
		// (0, 5) with 3 occupied gives a width of 2.
		float colliderSize = (1 + Mathf.Abs(range.y - range.x)) / Mathf.Max(numOccupied, 1);
			
		for (int i = 0; i < NumSpawnPoints; i++)
		{
			SpawnPoint currentPoint = SpawnPoints[i];
			SpawnPointUI spawnPointUI = this.spawnPointUIs[i];
			
			BoxCollider collider = spawnPointUI.BoxCollider;
            
			spawnPointUI.transform.localPosition = currentPoint.GetLocalPosition();
			
			// adjust the collider size to fit between two points, use the midpoint distance
			Vector3 size = collider.size;
			size.x = colliderSize;
			collider.size = size;

			if (i < numOccupied)
			{
				collider.enabled = true;
			}
			else
			{
				collider.enabled = false;
			}

		}
	}

	public void SetPreviewState(CharacterState.CombatPreviewState previewState) {
		switch (previewState) {
			case CharacterState.CombatPreviewState.Calculating:
				// Taking a fresh copy only on entry keeps the preview's own changes across
				// repeated Calculating calls.
				if (PreviewMode == false) {
					PreviewMode = true;
					DeepCopyTemporarySpawnPointsList();
				}
				break;
			case CharacterState.CombatPreviewState.Off:
			case CharacterState.CombatPreviewState.On:
				PreviewMode = false;
				break;
		}
	}
}
