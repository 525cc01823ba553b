/*
 * Holds one parsed deep link: its kind, the raw link text, and the sharecode or run id when that
 * kind carries one.
 */
namespace LansaLix
{
    public class DeepLinkData
    {
        public enum DeepLinkType
        {
            Invalid,
            Challenge,
            RunResult,
            Daily,
            HellRush
        }

        /// <summary>
        /// Defaults to Invalid, the zero value, until parsing succeeds.
        /// </summary>
        public DeepLinkType LinkType { get; set; }
        public string OriginalLink { get; set; } = string.Empty;
        public string Sharecode { get; set; } = string.Empty;
        public string RunId {  get; set; } = string.Empty;
    }
}
