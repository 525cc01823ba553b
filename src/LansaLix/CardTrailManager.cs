/*
 * Keeps one object pool per trail type and location, built in Start from the serialized TrailData
 * list. Hand pools are parented to this object and HUD pools under the HUD rect. AttachTrail takes
 * a pooled object, finds its CardTrail child and attaches it to a card. ReleaseTrail detaches the
 * trail at once, then a coroutine waits out the trail's lifetime before Finish resets it and the
 * pooled object is released. A separate camera can be pointed at a render texture for the HUD
 * trails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace LansaLix
{
	/// <summary>
	/// Manages all card trail renderers to avoid shared positions and rendering issues.
	/// Controls trail and handles the position logic between different coordinate systems.
	/// </summary>
	public class CardTrailManager : MonoBehaviour
	{
		/// <summary>
		/// One serialized entry per trail type; a later entry with the same type replaces the
		/// earlier pools in Start.
		/// </summary>
		[System.Serializable]
		struct TrailData
		{
			public TrailType trailType;
			public CardTrail handCardTrail;
			public CardTrail hudCardTrail;
		}

		public enum TrailLocation
		{ Hand, HUD }
		public enum TrailType
		{ Normal, Consume, Discard, SmallReward }

		#region Card Trail UI Fields
		[Header("Card Trail UI Fields")]
		[SerializeField]
		private Camera _hudCardTrailRenderCamera;
		[SerializeField]
		private List<TrailData> _trailInfo;
		[SerializeField]
		private RectTransform _hudParentTransform;
		#endregion

		private Dictionary<TrailType, Dictionary<TrailLocation, ObjectPoolWholePrefabs>> _trailPoolDictionary;
		private GraphicsSettingsManager _graphicsManager;
		private readonly uint POOL_SIZE = 10;
		private readonly uint GROW_SIZE = 3;
		private void Start()
		{
			_trailPoolDictionary = new Dictionary<TrailType, Dictionary<TrailLocation, ObjectPoolWholePrefabs>>();

			for (int i = 0; i < _trailInfo.Count; i++)
			{
				TrailData info = _trailInfo[i];
				_trailPoolDictionary[info.trailType] = new Dictionary<TrailLocation, ObjectPoolWholePrefabs>();

				_trailPoolDictionary[info.trailType][TrailLocation.Hand] = new ObjectPoolWholePrefabs(info.handCardTrail.gameObject, this.transform, POOL_SIZE, GROW_SIZE, includePrefabInPool: false);
				_trailPoolDictionary[info.trailType][TrailLocation.HUD] = new ObjectPoolWholePrefabs(info.hudCardTrail.gameObject, _hudParentTransform, POOL_SIZE, GROW_SIZE, includePrefabInPool: true);
			}
		}

		public CardTrail AttachTrail(Transform t, TrailType trailType, TrailLocation trailLocation, bool isReward = false)
		{
			// Returns null if no object is retrieved. Inactive children are searched because
			// CardTrail deactivates its own object in Awake.
			CardTrail trail = GetTrailPool(trailType, trailLocation)?.Retrieve()?.GetComponentInChildren<CardTrail>(true);
			// The manager is set before attaching so the first position update can already read
			// the HUD offset for reward trails.
			trail?.SetTrailManager(this);
			trail?.AttachToTransform(t, isReward);
			return trail;
		}

		public void ReleaseTrail(CardTrail cardTrail, bool forceStop = false)
		{
			if (cardTrail == null)
				return;

			// Detaches right away so the trail stops following the card while its tail fades.
			cardTrail.Detach();

			StartCoroutine(ReleaseTrailInternal(cardTrail, forceStop));
		}

		public void SetRenderTexture(RenderTexture trailRenderTexture)
		{
			_hudCardTrailRenderCamera.enabled = true;
			_hudCardTrailRenderCamera.targetTexture = trailRenderTexture;
		}

		public float GetCardHudVerticalOffset()
		{
			// Reward HUD trails subtract this value from the card's anchored y.
			return _hudParentTransform.anchoredPosition.y;
		}

		private ObjectPoolWholePrefabs GetTrailPool(TrailType trailType, TrailLocation trailLocation)
		{
			if (_trailPoolDictionary[trailType] != null)
			{
				return _trailPoolDictionary[trailType][trailLocation];
			}

			return null;
		}

		private IEnumerator ReleaseTrailInternal(CardTrail cardTrail, bool forceStop = false)
		{
			if (!forceStop)
			{
				// Waits the renderer's trail time so existing points finish fading; forceStop
				// releases on the same frame.
				yield return new WaitForSeconds(cardTrail.Trail.time);
			}

			// The object may have been destroyed during the wait; Unity's overloaded null check
			// catches that.
			if (cardTrail != null && cardTrail.gameObject != null)
			{
				cardTrail.Finish();
				// Releases the parent because that is the object the pool handed out; CardTrail
				// sits on its child.
				GetTrailPool(cardTrail.TrailType, cardTrail.TrailLocation)?.Release(cardTrail.transform.parent.gameObject);
			}
		}
	}
}
