// Stand-in for the Unity engine (UnityEngine): Light and LightShadows; nothing is lit, the settings are kept.
namespace UnityEngine
{
    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public sealed class Light : Behaviour
    {
        public Light()
        {
            intensity = 1f;
        }

        public float intensity { get; set; }
        public LightShadows shadows { get; set; }
    }
}
