/*
 * Boss anchor that forwards interpolation settings, camera offsets, activation and deactivation to
 * an optional camera anchor. It takes boss timing for its own interpolation duration.
 */
using UnityEngine;

namespace LansaLix
{
	public sealed class BossAnchor : BaseAnchor
	{
		[SerializeField] private CameraAnchor _cameraAnchor = null;
		[SerializeField] private BossState.AttackPhase _attackPhase;

        public BossState.AttackPhase AttackPhase
        {
            get { return _attackPhase; }
        }

        public OuterTrainSpawnPoint SpawnPoint
        {
            get;
            private set;
        }
                        
        /// <summary>
        /// Makes _interpDuration pick the HeroAscensionPause value.
        /// </summary>
        protected override bool UseBossTiming{ get { return true; } }
        
		/// <summary>
		/// The character attaches itself; the callback, if given, is passed along for when the boss
		/// reaches the anchor.
		/// </summary>
		public void AttachCharacter(CharacterState character, bool animate, System.Action bossReachedAnchor = null)
		{
			character.AttachToAnchor(this, animate, bossReachedAnchor);
		}

        public void SetSpawnPoint(OuterTrainSpawnPoint spawnPoint)
        {
            this.SpawnPoint = spawnPoint;
        }

		public void SetCameraInterpolationParams(DG.Tweening.Ease easeType)
		{
			if (_cameraAnchor != null)
            {
				_cameraAnchor.SetInterpolationParams(easeType);
            }
		}

		public void SetCameraOffsets(Vector3 cameraPositionOffset, Vector3 cameraEulerAngles)
		{
			if (_cameraAnchor != null)
			{
				_cameraAnchor.SetInitialOffsetPosition(cameraPositionOffset);
				_cameraAnchor.SetInitialLookDirection(cameraEulerAngles);
			}
		}

		/// <summary>
		/// Only Normal selection activates, interpolating both this anchor and the camera anchor;
		/// any other mode leaves both untouched.
		/// </summary>
		public void ActivateAnchor(RoomState.SelectionMode mode)
		{
			if (mode == RoomState.SelectionMode.Normal)
			{
				base.ActivateAnchor(AnchorActivateOption.InterpToAnchor);
				if (_cameraAnchor != null)
					_cameraAnchor.ActivateAnchor(AnchorActivateOption.InterpToAnchor);
			}
		}

        /// <summary>
        /// The camera anchor is deactivated before this one, and a missing camera anchor is
        /// skipped.
        /// </summary>
        public override void DeactivateAnchor()
        {
			if (_cameraAnchor != null)
				_cameraAnchor.DeactivateAnchor();
            base.DeactivateAnchor();
        }

        public override void OnDrawGizmos()
        {
            DrawAnchorGizmos("CameraAnchor.png");
        }
    }
}
