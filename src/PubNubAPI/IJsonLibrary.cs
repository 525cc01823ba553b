/*
 * JSON backend contract. It checks whether a string fits an array or a dictionary, serializes an
 * object, and deserializes into a list, a dictionary or a plain object.
 */
using System.Collections.Generic;

namespace PubNubAPI
{
    public interface IJsonLibrary
    {
        bool IsArrayCompatible(string jsonString);
        bool IsDictionaryCompatible(string jsonString);
        string SerializeToJsonString(object objectToSerialize);
        List<object> DeserializeToListOfObject(string jsonString);
        object DeserializeToObject(string jsonString);
        Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString);
    }
}
