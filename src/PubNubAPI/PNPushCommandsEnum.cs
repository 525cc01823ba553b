/*
 * Push notification environment and push service type. EnumMember gives the lowercase text used
 * when an environment is serialized by data-contract serialization; None has no such mapping.
 */
using System.Runtime.Serialization;

namespace PubNubAPI
{
    public enum PNPushEnvironment
    {
        [EnumMember(Value = "production")]
        /// <summary>
        /// Production environment.
        /// </summary>
        Production = 0,
        [EnumMember(Value = "development")]
        /// <summary>
        /// Development environment.
        /// </summary>
        Development,
        None
    }

    public enum PNPushType
    {
        None,
        GCM,
        APNS,
        MPNS,
        APNS2
    }
}
