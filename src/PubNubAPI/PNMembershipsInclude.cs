/*
 * Selects which membership fields to include: custom, space, or both.
 */
using PubNubAPI;

namespace PubNubAPI
{
    public enum PNMembershipsInclude
    {
        PNMembershipsCustom,
        PNMembershipsSpace, //default
        PNMembershipsSpaceCustom
    }
}
