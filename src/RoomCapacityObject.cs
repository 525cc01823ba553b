/*
 * Exposes a pip's background and fill images and kills any tweens on them when destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class RoomCapacityObject : MonoBehaviour
{
	[SerializeField] private Image bg;
	public Image BackgroundGraphic => bg;
	[SerializeField] private Image pip;
	public Image PipGraphic => pip;

	private void OnDestroy()
	{
		GameObjectUtil.OrNull(bg)?.DOKill();
		GameObjectUtil.OrNull(pip)?.DOKill();
	}
}
