/*
 * Makes a pupil swing loosely inside an eye under gravity, using Verlet integration. FixedUpdate
 * steps the pupil's world position from its last two positions plus a gravity term, and the
 * direction of that gravity depends on the team set through SetGravityBias. Update blends the last
 * two positions and writes the result to the pupil as a local position kept within a disc of the
 * given radius. The two sorting methods restack the base, pupil and overlay sprites;
 * SetSortingOrder offsets from the orders recorded in Awake.
 */
using UnityEngine;

public sealed class GooglyEyes : MonoBehaviour
{
	[SerializeField] private float radius = 1f;
	[SerializeField] private Transform pupil;
	[SerializeField] private SpriteRenderer spriteBase;
	[SerializeField] private SpriteRenderer spritePupil;
	[SerializeField] private SpriteRenderer spriteOverlay;

	/// <summary>
	/// Both positions are world-space, and their difference acts as the pupil's velocity in the
	/// Verlet step.
	/// </summary>
	private Vector3 pupilPosition;
	private Vector3 pupilPositionOld;
	private float interpolation;
	private Team.Type gravityTeam;
	/// <summary>
	/// These are captured once so that SetSortingOrder can reapply an offset without drift, whereas
	/// BringLayersForward adds to the current orders and stacks on repeated calls.
	/// </summary>
	private int baseInitialSortingOrder;
	private int pupilInitialSortingOrder;
	private int overlayInitialSortingOrder;
	
	private const int LAYER_FORWARD_ADDITION = 10;

	private void Awake() 
	{
		baseInitialSortingOrder = spriteBase.sortingOrder;
		pupilInitialSortingOrder = spritePupil.sortingOrder;
		overlayInitialSortingOrder = spriteOverlay.sortingOrder;
	}

	public void SetGravityBias(Team.Type team)
	{
		gravityTeam = team;
	}

	public void BringLayersForward(Vector3 localOffset, int sortingOrderTweak)
	{
		spriteBase.sortingOrder += sortingOrderTweak;
		spritePupil.sortingOrder += sortingOrderTweak;
		spriteOverlay.sortingOrder += sortingOrderTweak;
		transform.localPosition += localOffset;
	}

	public void SetSortingOrder(int sortingLayer, int sortingOrderOffset)
	{
		spriteBase.sortingLayerID = spritePupil.sortingLayerID = spriteOverlay.sortingLayerID = sortingLayer;
		spriteBase.sortingOrder = baseInitialSortingOrder + sortingOrderOffset;
		spritePupil.sortingOrder = pupilInitialSortingOrder + sortingOrderOffset;
		spriteOverlay.sortingOrder = overlayInitialSortingOrder + sortingOrderOffset;
	}

	private Vector3 ClampPupilToLocal(Vector3 worldPos)
	{
		// For example, with radius 1 a local point (3, 4, 0) lies beyond the radius and is scaled
		// back to (0.6, 0.8, 0); z is flattened first so depth never counts toward the distance.
		var localPos = transform.InverseTransformPoint(worldPos);
		localPos.z = 0f;
		if (localPos.sqrMagnitude > radius * radius)
		{
			localPos = localPos.normalized * radius;
		}
		return localPos;
	}

	private Vector3 GetGravity()
	{
		// Gravity is halved and its axes remapped: with gravity (0, -9.81, 0), Heroes get (-4.905,
		// 0, 0), Monsters get (4.905, 0, 0), and any other team keeps (0, -4.905, 0).
		var gravity = (Physics.gravity * 0.5f);
		var tmp = gravity.x;
		var z = gravity.y;
		var y = gravity.z;
		switch (gravityTeam)
		{
			case Team.Type.Heroes:
				gravity = new Vector3(z, y, tmp);
				break;
			case Team.Type.Monsters:
				gravity = new Vector3(-z, y, tmp);
				break;
		}
		return gravity;
	}

	private Vector3 GetNewPupilPosition()
	{
		// This is Verlet's step, x + (x - xOld) + a·dt². The result is clamped in local space and
		// then returned to world space, so the pupil can never be stored outside the radius.
		var pupilPos = 2f * pupilPosition - pupilPositionOld + GetGravity() * Time.deltaTime * Time.deltaTime;
		pupilPos = ClampPupilToLocal(pupilPos);
		pupilPos = transform.TransformPoint(pupilPos);
		return pupilPos;
	}

	private void FixedUpdate()
	{
		var newPupilPos = GetNewPupilPosition();
		// The current position must shift into the old slot before the new one is stored, or the
		// next step would lose its velocity.
		pupilPositionOld = pupilPosition;
		pupilPosition = newPupilPos;
		interpolation += Time.deltaTime;
	}

	private void Update()
	{
		// Time from fixed steps accumulates in interpolation during the frame; here it becomes a
		// 0..1 blend factor and is then reset to zero.
		interpolation = Mathf.Clamp01((Time.deltaTime - interpolation) / Time.fixedDeltaTime);
		var pupilPos = Vector3.Lerp(pupilPositionOld, pupilPosition, interpolation);
		// The blended world position is converted to this transform's local space and re-clamped,
		// because the eye may have moved since the fixed step.
		pupilPos = ClampPupilToLocal(pupilPos);
		pupil.localPosition = pupilPos;
		interpolation = 0f;
	}
}
