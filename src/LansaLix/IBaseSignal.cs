using System;
using System.Collections.Generic;

namespace LansaLix
{
    public interface IBaseSignal {
        void Dispatch(object[] args);

        /// <summary>
        /// Callbacks receive the signal itself plus the argument array, so one callback can serve
        /// several signals.
        /// </summary>
        void AddListener(Action<IBaseSignal, object[]> callback);

        void AddOnce (Action<IBaseSignal, object[]> callback);

        void RemoveListener(Action<IBaseSignal, object[]> callback);

        void RemoveAllListeners();

        // I don't think it will be necessary to remove this, but it may become necessary in the future to
        // uniquely identify instances of signals. In that case, instead of getting this list, we could get the signal's
        // unique ID.
        List<Type> GetTypes();
    }
}
