/*
 * Animates one floating notification over a character or a room. A ShowNotification overload
 * stores the data, the completion callback and a start delay, then SetupNotification places the
 * object and picks the icon or one of two labels. It also applies colour and font size from a
 * per-source style table. Update counts the delay down, then advances a normalized time over the
 * style's duration, and UpdatePropertiesAtTime drives scale, alpha and vertical offset from three
 * curves. When that time reaches 1 the animation stops and the callback runs once.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class PopupNotificationUI : MonoBehaviour
{
	public struct NotificationData
	{
		public string text;

		public Sprite sprite;

		public Source source;

		public ColorDisplayData.ColorType colorType;

		public bool outerTrainBoss;

		public bool isNegative;

		public bool forceUseCountLabel;

		/// <summary>
		/// Returns a copy with only source replaced; because NotificationData is a struct, the
		/// value it was called on keeps its original source.
		/// </summary>
		public NotificationData TransformSource(Source goalSource)
		{
			NotificationData result = this;
			result.source = goalSource;
			return result;
		}
	}

	/// <summary>
	/// Per-source presentation: an optional colour that overrides the notification's own, the
	/// animation length in seconds, the rise distance and the label font size.
	/// </summary>
	private struct Mapping
	{
		public ColorDisplayData.ColorType? colorType;

		public float duration;

		public float distance;

		public float fontSize;
	}

	public enum Source
	{
		DamageHeal,
		General,
		Trigger,
		IconOnly,
		Room
	}

	[SerializeField]
	private float _fontSize = 0.7f;

	[SerializeField]
	private float _negativeFontSizeMultiplier = 0.75f;

	[SerializeField]
	private float _iconOnlyZPositionOffset = 0.1f;

	[Space]
	[SerializeField]
	private float _durationDamageHeal = 0.6f;

	[SerializeField]
	private float _durationStatusEffect = 0.8f;

	[SerializeField]
	private float _durationTriggerBlessing = 1.2f;

	[SerializeField]
	private float _durationIconOnly = 0.9f;

	[SerializeField]
	private float _durationRoom = 1f;

	[Space]
	[SerializeField]
	private float _distanceDamageHeal = 1f;

	[SerializeField]
	private float _distanceStatusEffect = 1f;

	[SerializeField]
	private float _distanceTriggerBlessing = 1f;

	[Space]
	[SerializeField]
	private float _fontMultiplierDamageHeal = 1f;

	[SerializeField]
	private float _fontMultiplierStatusEffect = 1f;

	[SerializeField]
	private float _fontMultiplierTriggerBlessing = 1f;

	[SerializeField]
	private float _fontMultiplierRoom = 1f;

	/// <summary>
	/// Static, so every instance shares one table, built from the serialized values of whichever
	/// instance first reads StyleMapping; Inspector values on other instances do not affect it.
	/// </summary>
	private static Dictionary<Source, Mapping> _styleMapping;

	[SerializeField]
	private AnimationCurve _scaleCurve;

	[SerializeField]
	private AnimationCurve _alphaCurve;

	[SerializeField]
	private AnimationCurve _yAbsolutePositionCurve;

	[SerializeField]
	private float _distanceIconOnly;

	[SerializeField]
	private float _distanceRoom;

	[Space]
	[SerializeField]
	private Image _icon;

	[SerializeField]
	private TMP_Text _countLabel;

	[SerializeField]
	private TMP_Text _messageLabel;

	private NotificationData notificationData;

	private Action onCompleteAction;

	private float delay;

	private bool runAnimation;

	private float updateTime;

	private float moveDuration;

	private float moveDistance;

	private Vector3 startingLocalPosition;

	private PreferencesManager.AccessibilityColors accessibilityColors;

	/// <summary>
	/// Built lazily on first read. IconOnly gets no font size, so it stays zero, and Trigger is the
	/// only source that forces a colour.
	/// </summary>
	private Dictionary<Source, Mapping> StyleMapping
	{
		get
		{
			if (_styleMapping == null)
			{
				_styleMapping = new Dictionary<Source, Mapping>();
				_styleMapping[Source.DamageHeal] = new Mapping
				{
					duration = _durationDamageHeal,
					distance = _distanceDamageHeal,
					fontSize = _fontSize * _fontMultiplierDamageHeal
				};
				_styleMapping[Source.General] = new Mapping
				{
					duration = _durationStatusEffect,
					distance = _distanceStatusEffect,
					fontSize = _fontSize * _fontMultiplierStatusEffect
				};
				_styleMapping[Source.Trigger] = new Mapping
				{
					colorType = ColorDisplayData.ColorType.Trigger,
					duration = _durationTriggerBlessing,
					distance = _distanceTriggerBlessing,
					fontSize = _fontSize * _fontMultiplierTriggerBlessing
				};
				_styleMapping[Source.IconOnly] = new Mapping
				{
					duration = _durationIconOnly,
					distance = _distanceIconOnly
				};
				_styleMapping[Source.Room] = new Mapping
				{
					duration = _durationRoom,
					distance = _distanceRoom,
					fontSize = _fontSize * _fontMultiplierRoom
				};
			}
			return _styleMapping;
		}
	}

	public void SetAccessibilityColors(PreferencesManager.AccessibilityColors accessibilityColors)
	{
		this.accessibilityColors = accessibilityColors;
	}

	/// <summary>
	/// Places the notification at the character's notification point and holds it for delay seconds
	/// before it starts moving.
	/// </summary>
	public void ShowNotification(NotificationData notificationData, CharacterUI parentCharacter, float delay, Action onCompleteAction)
	{
		this.notificationData = notificationData;
		this.onCompleteAction = onCompleteAction;
		this.delay = delay;
		SetupNotification(parentCharacter.GetNotificationPosition());
	}

	/// <summary>
	/// Starts at the room's bounds centre with no delay.
	/// </summary>
	public void ShowNotification(NotificationData notificationData, RoomState parentRoom, Action onCompleteAction)
	{
		this.notificationData = notificationData;
		this.onCompleteAction = onCompleteAction;
		delay = 0f;
		SetupNotification(parentRoom.GetBounds().center);
	}

	private void SetupNotification(Vector3 parentPosition)
	{
		Mapping style;
		// A source missing from the table leaves the object as it was and never starts the
		// animation, so onCompleteAction is not called.
		if (!StyleMapping.TryGetValue(notificationData.source, out style))
		{
			return;
		}
		base.transform.localScale = Vector3.one;
		base.transform.position = parentPosition;
		if (notificationData.source == Source.IconOnly)
		{
			base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z + _iconOnlyZPositionOffset);
		}
		// Read after the world position is set, so the animation offsets are applied relative to
		// the parent.
		startingLocalPosition = base.transform.localPosition;
		_icon.enabled = notificationData.sprite != null && notificationData.source == Source.IconOnly;
		if (_icon.enabled)
		{
			_icon.color = Color.white;
			_icon.sprite = notificationData.sprite;
		}
		bool hasText = !string.IsNullOrEmpty(notificationData.text);
		_countLabel.enabled = false;
		_messageLabel.enabled = false;
		TMP_Text label = null;
		if (hasText)
		{
			// DamageHeal text, or any text with forceUseCountLabel set, goes to the count label;
			// other IconOnly text is not shown; every other source uses the message label.
			if (notificationData.source == Source.DamageHeal || notificationData.forceUseCountLabel)
			{
				label = _countLabel;
			}
			else if (notificationData.source != Source.IconOnly)
			{
				label = _messageLabel;
			}
		}
		if (label != null)
		{
			label.enabled = true;
			TextMeshProHelper.SetTextSafe(label, notificationData.text, true);
			ColorDisplayData.ColorType color = notificationData.colorType;
			// Example: a Trigger-sourced notification always takes the Trigger colour, whatever
			// colorType the caller passed.
			if (style.colorType.HasValue)
			{
				color = style.colorType.Value;
			}
			label.color = accessibilityColors.GetColor(color);
			label.fontSize = style.fontSize;
			// With defaults, 0.7 × 1 × 0.75 gives 0.525 for a negative notification.
			if (notificationData.isNegative)
			{
				label.fontSize *= _negativeFontSizeMultiplier;
			}
			// Right-aligns the label and moves the start one local unit left on x.
			if (notificationData.outerTrainBoss && notificationData.source != Source.DamageHeal)
			{
				label.alignment = TextAlignmentOptions.Right;
				startingLocalPosition.x -= 1f;
			}
			else
			{
				label.alignment = TextAlignmentOptions.Center;
			}
		}
		updateTime = 0f;
		moveDuration = style.duration;
		// Negative notifications move downward: a distance of 1 becomes -1.
		moveDistance = style.distance * (float)((!notificationData.isNegative) ? 1 : (-1));
		runAnimation = true;
		// Applies time 0 at once so the first visible frame shows the curves' starting scale and
		// alpha, not what the last run left behind.
		UpdatePropertiesAtTime();
	}

	private void Update()
	{
		if (!runAnimation)
		{
			return;
		}
		// Any frame time left over once the delay runs out is not added to updateTime.
		delay -= Time.deltaTime;
		if (delay > 0f)
		{
			return;
		}
		// Progress is normalized: with a 0.6 s duration at 60 frames per second each frame adds
		// about 0.028, so the end is reached after about 36 frames.
		updateTime += Time.deltaTime / moveDuration;
		UpdatePropertiesAtTime();
		if (updateTime >= 1f)
		{
			runAnimation = false;
			onCompleteAction?.Invoke();
		}
	}

	private void UpdatePropertiesAtTime()
	{
		// Clamped because the last frame usually overshoots 1; the curves are then read at their
		// end.
		float time = Mathf.Clamp(updateTime, 0f, 1f);
		float scale = _scaleCurve.Evaluate(time);
		base.transform.localScale = new Vector3(scale, scale, scale);
		float alpha = Mathf.Clamp(_alphaCurve.Evaluate(time), 0f, 1f);
		_icon.color = new Color(_icon.color.r, _icon.color.g, _icon.color.b, alpha);
		_countLabel.alpha = alpha;
		_messageLabel.alpha = alpha;
		// Negative curve values are floored at zero, so the popup never moves against the
		// direction set by the sign of moveDistance.
		float y = startingLocalPosition.y + Mathf.Max(_yAbsolutePositionCurve.Evaluate(time), 0f) * moveDistance;
		base.transform.localPosition = new Vector3(startingLocalPosition.x, y, startingLocalPosition.z);
	}
}
