// Stand-in for the Unity engine (UnityEngine): ISerializationCallbackReceiver, called around serialization
// (JsonUtility calls OnBeforeSerialize before writing an object and OnAfterDeserialize after reading one).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
