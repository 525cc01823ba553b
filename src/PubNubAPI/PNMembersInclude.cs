/*
 * Selects which member fields to include: custom, user, or both.
 */
using PubNubAPI;

namespace PubNubAPI
{
    public enum PNMembersInclude
    {
        PNMembersCustom,
        PNMembersUser, //default
        PNMembersUserCustom
    }
}
