// Stand-in for DOTween's modules (DOTweenModuleUI, DOTweenModuleSprite) and its TextMeshPro shortcuts:
// fades and colour tweens on UI graphics, canvas groups, sprite renderers and TextMeshPro texts, and
// scroll-rect position tweens. A fade moves only the alpha.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		internal static TweenerCore<Color, Color, ColorOptions> ColorTween(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, bool alphaOnly)
		{
			TweenerCore<Color, Color, ColorOptions> t = DOTween.To(getter, setter, endValue, duration);
			t.plugOptions.alphaOnly = alphaOnly;
			t.target = target;
			return t;
		}

		internal static Color Alpha(float alpha)
		{
			return new Color(0f, 0f, 0f, alpha);
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			TweenerCore<float, float, FloatOptions> t = DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return ColorTween(target, () => target.color, x => target.color = x, endValue, duration, false);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return ColorTween(target, () => target.color, x => target.color = x, Alpha(endValue), duration, true);
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			TweenerCore<float, float, FloatOptions> t = DOTween.To(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration);
			t.plugOptions.snapping = snapping;
			t.target = target;
			return t;
		}
	}

	public static class DOTweenModuleSprite
	{
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			return DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, endValue, duration, false);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, DOTweenModuleUI.Alpha(endValue), duration, true);
		}
	}

	public static class ShortcutExtensionsTMPText
	{
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration)
		{
			return DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, endValue, duration, false);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration)
		{
			return DOTweenModuleUI.ColorTween(target, () => target.color, x => target.color = x, DOTweenModuleUI.Alpha(endValue), duration, true);
		}
	}
}
