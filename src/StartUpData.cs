/*
 * Stores two timestamps as serialized strings and exposes them as UTC DateTime values. Text that
 * fails to parse yields DateTime.MinValue instead of throwing.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class StartUpData {

    [SerializeField]
    string dailyChallengeTimestamp;

    [SerializeField]
    string collectedChallengesTimestamp;

    public DateTime DailyChallengeTimestamp { get
        {
            if(!DateTime.TryParse(dailyChallengeTimestamp,out DateTime date))
            {
                return DateTime.MinValue;
            }
            // ToUniversalTime treats a parsed value of unspecified kind as local time before
            // converting it.
            return date.ToUniversalTime();
        } }

    public DateTime CustomChallengesTimestamp { get
        {
            if (!DateTime.TryParse(collectedChallengesTimestamp, out DateTime date))
            {
                return DateTime.MinValue;
            }
            return date.ToUniversalTime();
        } }

}
