/*
 * Makes a pooled trail renderer follow a card by moving the trail's parent object each LateUpdate.
 * Hand trails copy the card's world position, while HUD trails copy its anchored position.
 * Enabling and disabling always go through SetEnabled, which clears the trail's points before
 * toggling the GameObject. CardTrailManager calls SetTrailManager and then AttachToTransform when
 * it retrieves a trail. Detach stops the following while the tail fades, and Finish hides the
 * trail and resets its parent before the object goes back to the pool.
 */
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Component for a card trail - attaches to a trail renderer.
	/// </summary>
	public class CardTrail : MonoBehaviour
	{
		[SerializeField]
		private CardTrailManager.TrailLocation _trailLocation;
		[SerializeField]
		private CardTrailManager.TrailType _trailType;
		/// <summary>
		/// The card being followed; while null, UpdateTrailPosition returns early and the trail
		/// stays where it is.
		/// </summary>
		private Transform _linkedTransform;
		private RectTransform _parentRectTransform;
		private bool _isRewardTrail;
		private TrailRenderer _trailRenderer;
		private CardTrailManager _trailManager;

		public CardTrailManager.TrailLocation TrailLocation => _trailLocation;
		public CardTrailManager.TrailType TrailType => _trailType;
		public TrailRenderer Trail => _trailRenderer;

		private void Awake()
		{
			_trailRenderer = GetComponent<TrailRenderer>();
			// Starts hidden until AttachToTransform places it.
			SetEnabled(false);
		}

		private void LateUpdate()
		{
			UpdateTrailPosition();
		}

		public void SetTrailManager(CardTrailManager trailManager)
		{
			_trailManager = trailManager;
		}

		public void AttachToTransform(Transform linkedTransform, bool isRewardTrail = false)
		{
			// Disabling first clears old points, so the trail does not streak from its last
			// location to the new card.
			SetEnabled(false);
			_linkedTransform = linkedTransform;
			_isRewardTrail = isRewardTrail;

			if (_trailLocation == CardTrailManager.TrailLocation.Hand)
			{
				GameObjectUtil.SetParentKeepLocalScale(this.transform.parent, linkedTransform.parent, false);
			}
			else if (_trailLocation == CardTrailManager.TrailLocation.HUD)
			{
				// HUD trails keep their parent and copy anchored positions into it, so
				// UpdateTrailPosition and Finish rely on this cached rect.
				_parentRectTransform = this.transform.parent.GetComponent<RectTransform>();
			}

			// Positions the trail before enabling it so the first trail point starts at the card.
			UpdateTrailPosition();
			SetEnabled(true);
		}

		public void Detach()
		{
			_linkedTransform = null;
		}

		public void Finish()
		{
			SetEnabled(false);
			Detach();

			if (_trailLocation == CardTrailManager.TrailLocation.Hand)
			{
				this.transform.parent.position = Vector3.zero;
			}
			else if (_trailLocation == CardTrailManager.TrailLocation.HUD)
			{
				_parentRectTransform.anchoredPosition = Vector2.zero;
			}
		}

		private void UpdateTrailPosition()
		{
			if (!this.gameObject.activeSelf || _linkedTransform == null)
				return;

			if (_trailLocation == CardTrailManager.TrailLocation.Hand)
			{
				this.transform.parent.position = _linkedTransform.position;
			}
			else if (_trailLocation == CardTrailManager.TrailLocation.HUD)
			{
				Vector2 newPosition = _linkedTransform.GetComponent<RectTransform>().anchoredPosition;

				if (_isRewardTrail)
				{
					// Reward trails subtract the HUD parent's anchored y. For example, a card at y
					// 300 under a parent at y 50 puts the trail at 250.
					newPosition.y -= (_trailManager != null) ? _trailManager.GetCardHudVerticalOffset() : 0;
				}

				_parentRectTransform.anchoredPosition = newPosition;
			}
		}

		private void SetEnabled(bool enabled)
		{
			// Returns without clearing when the object is already in the requested state, so a
			// repeated call leaves a live trail intact.
			if (this.gameObject == null || this.gameObject.activeSelf == enabled)
				return;

			if (_trailRenderer == null)
			{
				_trailRenderer = GetComponent<TrailRenderer>();
			}

			_trailRenderer.Clear();
			this.gameObject.SetActive(enabled);
		}
	}
}
