// Stand-in for DOTween (DG.Tweening.Plugins.Options and DG.Tweening.Core): option structs carried by a
// TweenerCore, and the getter/setter delegates a tween drives its value through.
namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
	public interface IPlugOptions
	{
	}

	public struct FloatOptions : IPlugOptions
	{
		public bool snapping;
	}

	public struct VectorOptions : IPlugOptions
	{
		public AxisConstraint axisConstraint;
		public bool snapping;
	}

	public struct ColorOptions : IPlugOptions
	{
		public bool alphaOnly;
	}

	public struct QuaternionOptions : IPlugOptions
	{
		public RotateMode rotateMode;
	}

	/// <summary>Options for the shake and punch tweens, which run through a list of offsets.</summary>
	public struct Vector3ArrayOptions : IPlugOptions
	{
		public bool snapping;
	}
}
