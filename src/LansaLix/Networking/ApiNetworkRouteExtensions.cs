/*
 * Builds an API URL string: the root (the override if it is not blank, otherwise the configured
 * ApiRoot), then an optional version segment, the lowercased route name and the parameters. One
 * static StringBuilder is created on first use and cleared on every call.
 */
using System;
using System.Linq;
using System.Text;

namespace LansaLix.Networking {
    public static class ApiNetworkRouteExtensions {
        private static StringBuilder stringBuilder;

        public static string GetApiRoute(
            this ApiNetworkRoute route,
            string parameters = "",
            string version = "",
            string apiRootOverride = "") 
        {
            stringBuilder ??= new StringBuilder(256);
            stringBuilder.Clear();

            stringBuilder.Append(!string.IsNullOrWhiteSpace(apiRootOverride) ? apiRootOverride : AppManager.EnvironmentConfig.ApiRoot);

            // The ROOT route returns the root alone and ignores version and parameters.
            if (route != ApiNetworkRoute.ROOT) {
                if (!string.IsNullOrEmpty(version)) {
                    stringBuilder.Append("/");
                    stringBuilder.Append(version);
                }
                stringBuilder.Append("/");
                stringBuilder.Append(route.ToString().ToLowerInvariant());

                if (!string.IsNullOrEmpty(parameters)) {
                    // A query string is appended as is, while other parameters get a slash first.
                    // For example, version "v2" with parameters "?x=1" gives root/v2/route?x=1,
                    // while parameters "7" give root/v2/route/7.
                    if (!parameters.StartsWith("?")) {
                        stringBuilder.Append("/");
                    }
                    stringBuilder.Append(parameters);
                }
            }

            return stringBuilder.ToString();
        }

    }
}
