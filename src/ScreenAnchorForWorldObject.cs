/*
 * Moves a world object to the world position under this UI element's screen position, keeping the
 * object's current depth from the camera; runs on Start, on rect resize, in edit mode and from the
 * context menu.
 */
using UnityEngine;
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ScreenAnchorForWorldObject : MonoBehaviour
{
	[SerializeField]
	private Camera worldCamera;

	[SerializeField]
	private Transform worldObject;

	private void Start()
	{
		Reposition();
	}

	private void OnRectTransformDimensionsChange()
	{
		Reposition();
	}

	[ContextMenu("Reposition")]
	private void Reposition()
	{
		if ((bool)worldCamera && (bool)worldObject)
		{
			Vector3 position = base.transform.position;
			// A screen point's z is distance from the camera, so ScreenToWorldPoint places the
			// object back at the depth it already had.
			position.z = worldCamera.WorldToScreenPoint(worldObject.position).z;
			Vector3 position2 = worldCamera.ScreenToWorldPoint(position);
			worldObject.position = position2;
		}
	}
}
