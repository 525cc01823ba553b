/*
 * Options for extra user or space data; only custom is defined.
 */
namespace PubNubAPI
{
    public enum PNUserSpaceInclude
    {
        PNUserSpaceCustom
    }
}
