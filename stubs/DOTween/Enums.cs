// Stand-in for DOTween (DG.Tweening): the enums and callback delegates the game uses.
namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate void TweenCallback<in T>(T value);

	/// <summary>Easing curves (Robert Penner's equations, evaluated by EaseManager).</summary>
	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuart,
		OutQuart,
		InOutQuart,
		InQuint,
		OutQuint,
		InOutQuint,
		InExpo,
		OutExpo,
		InOutExpo,
		InCirc,
		OutCirc,
		InOutCirc,
		InElastic,
		OutElastic,
		InOutElastic,
		InBack,
		OutBack,
		InOutBack,
		InBounce,
		OutBounce,
		InOutBounce
	}

	public enum LoopType
	{
		/// <summary>Each loop starts again from the start value.</summary>
		Restart,
		/// <summary>Loops go forward, then backward, and so on.</summary>
		Yoyo,
		/// <summary>Each loop adds the whole change again to the end value of the previous one.</summary>
		Incremental
	}

	public enum RotateMode
	{
		/// <summary>Shortest way, never turning more than 180 degrees on an axis.</summary>
		Fast,
		/// <summary>The exact euler values given, even beyond 360 degrees.</summary>
		FastBeyond360
	}

	public enum AxisConstraint
	{
		None = 0,
		X = 2,
		Y = 4,
		Z = 8,
		W = 16
	}

	public enum PathType
	{
		Linear,
		CatmullRom,
		CubicBezier
	}

	public enum PathMode
	{
		Ignore,
		Full3D,
		TopDown2D,
		Sidescroller2D
	}
}
