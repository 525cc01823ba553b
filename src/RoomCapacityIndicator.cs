/*
 * Shows a room's capacity as a row of pips: one per slot up to max, blinking preview pips for the
 * next spawn, an overflow group for occupants beyond max, and a max-room label. SetCapacity runs
 * four steps in order. It rebuilds pips only when max changes, colors and shows the main pips,
 * then sizes and fills the overflow container placed after the main row, and finally toggles the
 * label. CapacityIndicators, from the base class, holds the pip images that the later steps and
 * KillPipsTweens iterate.
 */
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public sealed class RoomCapacityIndicator : CapacityIndicator
{
	[SerializeField] private Color previewColor;
	/// <summary>
	/// Derived once from previewColor with half its alpha; an alpha of 0.8 gives 0.4. Color.clear
	/// marks the value as not yet computed.
	/// </summary>
	private Color PreviewBlinkColor
	{
		get
		{
			if (_previewBlinkColor == Color.clear)
			{
				_previewBlinkColor = new Color(previewColor.r, previewColor.g, previewColor.b, previewColor.a / 2.0f);
			}
			return _previewBlinkColor;
		}
	}

	[SerializeField] RoomCapacityObject roomCapacityObjectPrefab;

	[Header("Overall Layout Properties")]
	[SerializeField] HorizontalLayoutGroup overflowContainer;
	[SerializeField] Image overflowContainerBackground;
	[SerializeField] Color overflowBackingColor;
	[SerializeField] Color overflowPipHighlightedColor;

	[Header("Max Properties")]
	[SerializeField, LocalizedTextKey]
	private string maxRoomSizeTextKey;
	[SerializeField] private TMP_Text maxRoomTextElement;

	[Header("Sizing Properties for Dynamic Layouts")]
	[SerializeField] float fixedBufferWidth = 14;
	[SerializeField] float pipIndicatorWidth = 24;
	[SerializeField] float pipIndicatorBufferWidth = 2;
	private volatile bool hasSetUpDisplay = false;

	private Color _previewBlinkColor = Color.clear;

	private List<RoomCapacityObject> pips;
	private List<RoomCapacityObject> overflowPips;

	/// <summary>
	/// Gap between the main pip row and the overflow container.
	/// </summary>
	private const float OverflowLeftPadding = 1f;

	#region MonoBehaviour

	private void Start()
	{
		maxRoomTextElement.text = maxRoomSizeTextKey.Localize();
		maxRoomTextElement.enabled = false;
	}

	private void OnDestroy()
	{
		KillPipsTweens();
	}

	#endregion

	public void KillPipsTweens()
	{
		// Kills the looping color tweens on every main pip; the null check skips only entries that
		// are truly null.
		foreach (Image pip in CapacityIndicators)
		{
			if (pip is null)
				continue;

			pip.DOKill();
		}
	}

	public override void SetCapacity(CapacityInfo capacityInfo)
	{
		// The order matters: the later steps read CapacityIndicators, which SetupMainPips fills.
		SetupMainPips(capacityInfo);
		ShowHideMainPips(capacityInfo);
		ShowHideOverflowPips(capacityInfo);
		ShowHideMaxRoomTextElement(capacityInfo);
	}

	private float GetContainerWidth(int count)
	{
		return fixedBufferWidth * 2 + pipIndicatorWidth * count + pipIndicatorBufferWidth * (count - 1);
	}

	private void SetupMainPips(CapacityInfo capacityInfo)
	{
		// When max changes, the old pips are detached before Destroy, because Destroy waits until
		// the end of the frame and the layout would otherwise still count them.
		if (pips != null && capacityInfo.max != pips.Count)
		{
			foreach (var pip in pips)
			{
				pip.gameObject.transform.SetParent(null);
				Destroy(pip.gameObject);
			}
			pips.Clear();
			hasSetUpDisplay = false;
		}

		if (hasSetUpDisplay == false)
		{
			hasSetUpDisplay = true;
			pips = new List<RoomCapacityObject>();
			// Cleared so that CapacityIndicators holds exactly the new pips, in index order.
			CapacityIndicators.Clear();

			// Setup Pips
			for (int j = 0; j < capacityInfo.max; j++)
			{
				RoomCapacityObject newPip = Instantiate(roomCapacityObjectPrefab, Vector3.zero, Quaternion.identity, transform);
				pips.Add(newPip);
				newPip.transform.localPosition = Vector3.zero;
				CapacityIndicators.Add(newPip.PipGraphic);
			}

			// Pip Container Sizing
			RectTransform pipContainer = GetComponent<RectTransform>();
			Vector2 pipContainerMax = pipContainer.offsetMax;
			// Sets the container width; with the default sizes and a max of 4 it is 14*2 + 24*4 +
			// 2*3 = 130.
			pipContainerMax.x = GetContainerWidth(capacityInfo.max);
			pipContainer.offsetMax = pipContainerMax;
		}
	}

	private void ShowHideMainPips(CapacityInfo capacityInfo)
	{
		//show constant normal pips
		int normalPipCount = capacityInfo.count;
		//show preview pips randing from normalPipCount to preview pips count
		int previewPipsCount = capacityInfo.nextSpawn;

		// Every pip's tween is killed and its color reset first, so a pip that was previewing last
		// time stops blinking.
		for (int j = 0; j < CapacityIndicators.Count; j++)
		{
			//kill tweens and reset pip colors, setting up for setting pip state appropriately
			Image currentPipIndicator = CapacityIndicators[j];

			if(!(currentPipIndicator is null))
			{
				currentPipIndicator.DOKill();
			}

			if (currentPipIndicator)
			{
				currentPipIndicator.color = Color.white;
			}

			currentPipIndicator?.gameObject.SetActive(j < normalPipCount);

			// Pips from count to count+nextSpawn blink between the half-alpha color and
			// previewColor, 0.5 s each way, without end. Example: max 4, count 2, nextSpawn 1
			// gives pips 0 and 1 white, pip 2 blinking and pip 3 hidden.
			if (j >= normalPipCount && j < normalPipCount + previewPipsCount)
			{
				if (currentPipIndicator)
				{
					currentPipIndicator.color = PreviewBlinkColor;
				}
				currentPipIndicator?.gameObject.SetActive(true);

				currentPipIndicator?.DOColor(previewColor, 0.5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
			}
		}
	}

	private void ShowHideOverflowPips(CapacityInfo capacityInfo)
	{
		// The main capacity is the number of main pips, so occupants past max overflow; count 6
		// with max 4 gives 2.
		int overflowCount = capacityInfo.count - CapacityIndicators.Count;
		bool hasOverflowPips = overflowCount > 0;

		//grow/shrink container depending on overflow pips
		if (hasOverflowPips)
		{
			overflowPips = overflowPips ?? new List<RoomCapacityObject>(CapacityIndicators.Count);

			// Overflow pips are created only as needed and then reused; surplus ones are hidden
			// rather than destroyed.
			for (int i = overflowPips.Count; i < overflowCount; i++)
			{
				RoomCapacityObject newOverflowPip = Instantiate(roomCapacityObjectPrefab, Vector3.zero, Quaternion.identity, overflowContainer.transform);
				newOverflowPip.transform.localPosition = Vector3.zero;
				newOverflowPip.BackgroundGraphic.color = overflowBackingColor;
				newOverflowPip.PipGraphic.color = overflowPipHighlightedColor;
				overflowPips.Add(newOverflowPip);
			}

			for (int i = 0; i < overflowPips.Count; i++)
			{
				overflowPips[i].gameObject.SetActive(i < overflowCount);
			}


			///////////////Adjust width of Overflow Container Widths///////////////
			float mainPipWidth = GetContainerWidth(capacityInfo.max);
			float overflowPipWidth = GetContainerWidth(overflowCount);

			RectTransform overflow = overflowContainer.GetComponent<RectTransform>();
			Vector2 overflowContainerMin = overflow.offsetMin;
			Vector2 overflowContainerMax = overflow.offsetMax;
			// With the default sizes, max 4 and 2 overflow pips, the left edge is 130 + 1 = 131
			// and the right edge is 131 + 78 = 209.
			overflowContainerMin.x = mainPipWidth + OverflowLeftPadding;
			overflowContainerMax.x = overflowContainerMin.x + overflowPipWidth;
			overflow.offsetMin = overflowContainerMin;
			overflow.offsetMax = overflowContainerMax;
		}

		// The container is hidden whenever there is no overflow.
		overflowContainer.gameObject.SetActive(hasOverflowPips);
	}

	private void ShowHideMaxRoomTextElement(CapacityInfo capacityInfo)
	{
		if (capacityInfo.isAtMaxSpawnPoints)
		{
			maxRoomTextElement.enabled = true;
		}
		else
		{
			maxRoomTextElement.enabled = false;
		}
	}
}
