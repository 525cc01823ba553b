/*
 * Serializable persistence scope: a single run (0) or a single battle (1).
 */
using System;

[Serializable]
public enum PersistenceMode
{
    SingleRun = 0,
    SingleBattle = 1
}
