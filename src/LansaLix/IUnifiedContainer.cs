using System;
using UnityEngine;

/// <summary>
/// Holds a reference to an interface, which Unity cannot serialize directly: an assigned object
/// that implements TResult is serialized as a plain object reference. Result reads the interface
/// back; code can also set Result to any implementation, serializable or not.
/// </summary>
[Serializable]
public class IUnifiedContainer<TResult> where TResult : class
{
    [SerializeField]
    private UnityEngine.Object _object;

    private TResult _result;

    public TResult Result
    {
        get
        {
            if (_result == null && _object != null) {
                _result = _object as TResult;
            }
            return _result;
        }
        set
        {
            _result = value;
            _object = value as UnityEngine.Object;
        }
    }
}
