/*
 * Signal exposing its listener as one settable delegate, plus clearing of all listeners.
 */
using System;


namespace LansaLix {
    public interface ISignal {

        Delegate listener { get; set; }

        void RemoveAllListeners();
    }
}
