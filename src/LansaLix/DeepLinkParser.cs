using LansaLix.Logging;
using System;

namespace LansaLix
{

    /// <summary>
    /// Responsible for parsing both monstertrain:// and -sharecode links
    /// </summary>
    static public class DeepLinkParser
    {
        public const string UriSchemeRoot = "monstertrain";
        public const string UriSchemeHostChallenge = "challenge";
        public const string UriSchemeHostRunResult = "runresult";
        public const string UriSchemeHostDaily = "daily";
        public const string UriSchemeHostHellRush = "hellrush";

        public const string UriSchemePrefix = UriSchemeRoot + "://";

        /// <summary>
        /// A valid monstertrain:// link acts as follows:
        /// 
        /// For resulting in a sharecode, extract the absolute path after the URI super domain per RFC facts. 
        /// Strip off forward slashes, and provide this value as the sharecode.
        /// 
        /// For resulting in a runId, extract the absolute path after the URI super domain per RFC facts.
        /// Strip off forward slashes, and provide this value as the runId.
        /// 
        /// Daily and hell rush links need no additional data.
        /// </summary>
        /// <param name="link">A MonsterTrain RFC Uri</param>
        /// <param name="deepLinkData">Parsed link data; its link type is Invalid if parsing failed</param>
        /// <returns></returns>
        static public bool TryGetDeepLinkData(string link, out DeepLinkData deepLinkData)
        {
            // The link type starts as Invalid, so every false return leaves Invalid set.
            deepLinkData = new DeepLinkData(); ;
            deepLinkData.LinkType = DeepLinkData.DeepLinkType.Invalid;
            deepLinkData.OriginalLink = link;

            // A case-sensitive prefix check rejects any other string before Uri parsing, which
            // would throw on malformed input.
            if (!link.StartsWith(UriSchemePrefix))
                return false;

            try
            {
                Uri requestUri = new Uri(link);
                deepLinkData.LinkType = GetDeepLinkType(requestUri);

                if (deepLinkData.LinkType == DeepLinkData.DeepLinkType.Invalid)
                    return false;

                // Daily and hell rush links are valid without a path.
                if (deepLinkData.LinkType == DeepLinkData.DeepLinkType.Daily || deepLinkData.LinkType == DeepLinkData.DeepLinkType.HellRush)
                {
                    return true;
                }

                if (deepLinkData.LinkType == DeepLinkData.DeepLinkType.Challenge && !string.IsNullOrEmpty(requestUri.AbsolutePath.Trim('/')))
                {
                    deepLinkData.Sharecode = requestUri.AbsolutePath.Trim('/');
                }
                else if (deepLinkData.LinkType == DeepLinkData.DeepLinkType.RunResult && !string.IsNullOrEmpty(requestUri.AbsolutePath.Trim('/')))
                {
                    deepLinkData.RunId = requestUri.AbsolutePath.Trim('/');

                    Guid guid;
                    // A run result is accepted only if its path is a valid GUID.
                    if (!Guid.TryParse(deepLinkData.RunId, out guid))
                    {
                        Log.Error(LogGroups.Engine, $"Couldn't parse monstertrain:// URI. Determined to be RunResult link type, but found invalid RunId. Ignoring {link}");
                        deepLinkData.LinkType = DeepLinkData.DeepLinkType.Invalid;
                        return false; // Don't like an invalid RunId
                    }
                }
                else
                {
                    Log.Error(LogGroups.Engine, $"Couldn't parse monstertrain:// URI. Valid link type available, but found no path for additional data. Ignoring {link}");
                    deepLinkData.LinkType = DeepLinkData.DeepLinkType.Invalid;
                    return false;
                }

                return true;
            }
            catch(Exception e)
            {
                Log.Error(LogGroups.Engine, $"Couldn't parse monstertrain:// URI. Ignoring {link}\n{e}");
            }

            return false;
        }

        static private DeepLinkData.DeepLinkType GetDeepLinkType(Uri link)
        {
            // Host matching is exact; Uri lowercases the host, so mixed-case hosts still match.
            switch(link.Host)
            {
                case UriSchemeHostChallenge:
                    return DeepLinkData.DeepLinkType.Challenge;
                case UriSchemeHostRunResult:
                    return DeepLinkData.DeepLinkType.RunResult;
                case UriSchemeHostDaily:
                    return DeepLinkData.DeepLinkType.Daily;
                case UriSchemeHostHellRush:
                    return DeepLinkData.DeepLinkType.HellRush;

                default:
                    return DeepLinkData.DeepLinkType.Invalid;
            }
        }
    }

}
