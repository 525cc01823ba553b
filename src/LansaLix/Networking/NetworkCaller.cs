/*
 * Sends backend API requests with UnityWebRequest, and shares one response cache and the
 * NetworkOffline flag across all callers. Get and Post build the endpoint from the route, answer
 * from the cache when a live entry exists, and otherwise pass CallNetworkParams to CallNetwork.
 * CallNetwork serializes the payload, asks the platform services whether the device is offline,
 * and then sends synchronously or asynchronously. AfterRequestHandler reports the result, caches
 * successful bodies when the policy has a ttl, and disposes the request. Failures go through
 * HandleFailure, which may refresh the authorization token once and replay the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using LansaLix.Logging;

namespace LansaLix.Networking
{
    public static class NetworkCaller
    {
        /// <summary>
        /// Overwritten by the platform offline check on every CallNetwork. HandleFailure forces it
        /// to true on a 503 or a timeout.
        /// </summary>
        public static bool NetworkOffline { get; private set; }
        /// <summary>
        /// Keyed first by route, then by the lowercased full URI plus the policy's customKey. Only
        /// CacheResponse adds entries; entries leave through expiry in CheckResponseCache or
        /// through count eviction.
        /// </summary>
        private static Dictionary<ApiNetworkRoute, Dictionary<string, ResponseCache>> responseCache = new Dictionary<ApiNetworkRoute, Dictionary<string, ResponseCache>>();

        private const string BuildNumberRequestHeader = "LansaLix-Build-Number";
        private const string EnvironmentAuthorizationRequestHeader = "LansaLix-Environment-Authentication-Key";
        private const string PlatformAuthorizationRequestHeader = "LansaLix-Platform-Authentication-Key";
        private const string AuthorizationRequestHeader = "Authorization";
        private const string AuthorizationRequestBearerPrefix = "Bearer";

        private const int MAX_TIMEOUT = 30;

        private static bool IsRequestSuccessful(this UnityWebRequest request)
        {
            // Transport and HTTP error flags fail the request first. After that only 2xx counts as
            // success, so a 304 fails even with no error flag set.
            if (request.isHttpError || request.isNetworkError)
            {
                return false;
            }

            long code = request.responseCode;

            return code >= 200 && code < 300;
        }

        /// <summary>
        /// Builds a request without sending it. When formDataFiles is non-null, even if empty, the
        /// body is multipart. Otherwise a raw UTF-8 body of the given mimeType is attached, but
        /// only when payload is non-empty. The headers are added in both cases.
        /// </summary>
        private static UnityWebRequest CreateWebRequest(string endpoint, string payload, string requestMethod, MimeType mimeType, string authorizationToken = "", List<FormDataFile> formDataFiles = null)
        {
            var downloadHandler = new DownloadHandlerBuffer();

            UnityWebRequest request = default;

            if (formDataFiles != null)
            {
                var formData = new List<IMultipartFormSection>();

                if (!string.IsNullOrEmpty(payload))
                {
                    formData.Add(new MultipartFormDataSection(MultipartFormDataKey.Content.GetName(), payload));
                }

                foreach (var formDataFile in formDataFiles)
                {
                    if(formDataFile.Bytes != null)
                    {
                        string formFileName = formDataFile.Key.GetName();

                        var multipartSection = new MultipartFormFileSection(formFileName, formDataFile.Bytes, formDataFile.FileName, formDataFile.Key.GetContentType());

                        // Only screenshots get a size log, and the size counted is the bytes in
                        // the built section.
                        if (formDataFile.Key == MultipartFormDataKey.Screenshot)
                        {
                            Log.Verbose(LogGroups.Network, $"Screenshot size in BackendNetworkCaller.CreateWebRequest: {multipartSection.sectionData.Length}");
                        }

                        formData.Add(multipartSection);
                    }
                }

                // UnityWebRequest.Post builds the multipart body and always uses POST, whatever
                // requestMethod says. A non-empty payload travels as the "content" section, and files
                // with null Bytes are left out.
                request = UnityWebRequest.Post(endpoint, formData);
            }
            else
            {
                request = new UnityWebRequest(endpoint, requestMethod);
            }

            request.downloadHandler = downloadHandler;
            // The request owns both handlers, so the Dispose call in AfterRequestHandler frees
            // them as well.
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;
            request.timeout = MAX_TIMEOUT;
            request.SetRequestHeader(BuildNumberRequestHeader, AppManager.BuildNumber);

            // A blank or whitespace token means no Authorization header is sent; any other token
            // is sent as "Bearer" followed by a space and the token.
            if (!string.IsNullOrWhiteSpace(authorizationToken))
            {
                request.SetRequestHeader(AuthorizationRequestHeader, $"{AuthorizationRequestBearerPrefix} {authorizationToken}");
            }

            // This header is always sent, with an empty value when no environment key is set.
            request.SetRequestHeader(EnvironmentAuthorizationRequestHeader, AppManager.EnvironmentConfig.EnvironmentAuthenticationKey ?? string.Empty);

            var platformToken = AppManager.PlatformServices.GetAuthenticationToken();
            if (!string.IsNullOrWhiteSpace(platformToken))
            {
                request.SetRequestHeader(PlatformAuthorizationRequestHeader, platformToken);
            }

            // Skipped for multipart requests, because UnityWebRequest.Post already set an upload
            // handler holding the form sections, and assigning a new one would replace it.
            if (!string.IsNullOrEmpty(payload) && formDataFiles == null)
            {
                var uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload))
                {
                    contentType = mimeType.Evaluate()
                };

                request.uploadHandler = uploadHandler;
            }

            return request;
        }

        /// <summary>
        /// Runs once per sent request, after it completes, on either send path. onSuccess runs
        /// before the cache write, so a Get for the same URL made inside that callback still misses
        /// the cache. NetworkErrorInformation is built before Dispose, while the handlers still
        /// hold the response.
        /// </summary>
        private static void AfterRequestHandler(UnityWebRequest request, Action<string> onSuccess = null, Action<NetworkErrorInformation> onFailure = null, CachePolicy cachePolicy = default)
        {
            if (IsRequestSuccessful(request))
            {
                onSuccess?.Invoke(request.downloadHandler.text);

                if(cachePolicy.ttl > 0)
                {
                    CacheResponse(request, cachePolicy);
                }
            }
            else
            {
                string errorMessage = $"{request.error} response from {request.uri} (text: '{request.downloadHandler?.text}')";
                // The match is case-insensitive and runs over the whole message, including the
                // body text. A message that mentions an expired token is logged as a warning
                // rather than an error.
                if (errorMessage.ToLowerInvariant().Contains(NetworkErrorInformation.TokenExpiredErrorMessage.ToLowerInvariant()))
                {
                    Log.Warning(LogGroups.Network, errorMessage);
                }
                else
                {
                    Log.Error(LogGroups.Network, errorMessage);
                }

                onFailure?.Invoke(new NetworkErrorInformation(request));
            }

            request.Dispose();
        }

        private static void CacheResponse(UnityWebRequest request, CachePolicy cachePolicy)
        {
            for (int byteCount = 0; byteCount < request.uri.Segments.Length; ++byteCount)
            {
                if (request.uri.Segments[byteCount].ToLowerInvariant() == "api/" && request.uri.Segments.Length - 1 >= byteCount + 2)
                {
                    if (!Enum.TryParse(request.uri.Segments[byteCount + 2].Trim(new char[] { '/' }), true, out ApiNetworkRoute apiNetworkRoute))
                    {
                        break;
                    }

                    if (!responseCache.ContainsKey(apiNetworkRoute))
                    {
                        responseCache.Add(apiNetworkRoute, new Dictionary<string, ResponseCache>());
                    }

                    var networkRouteResponseCache = responseCache[apiNetworkRoute];

                    // Uses the same key shape as CheckResponseCache. An existing entry is left
                    // alone, so the first stored body stays until a lookup finds it expired and
                    // removes it.
                    string fullPathWithQueryParams = request.uri.ToString().ToLowerInvariant() + cachePolicy.customKey;
                    if (networkRouteResponseCache.ContainsKey(fullPathWithQueryParams))
                    {
                        break;
                    }

                    // A count of 0 means no limit. When the route's cache is full, the entry that
                    // expires soonest is removed first. With count 2 and entries expiring in 10s
                    // and 40s, adding a third entry drops the 10s one.
                    if (cachePolicy.count > 0 && networkRouteResponseCache.Count >= cachePolicy.count)
                    {
                        var firstKey = networkRouteResponseCache.OrderBy(c => c.Value.Expiration).First();
                        networkRouteResponseCache.Remove(firstKey.Key);
                    }

                    networkRouteResponseCache.Add(fullPathWithQueryParams, new ResponseCache
                    {
                        ResponseText = request.downloadHandler.text,
                        Expiration = DateTime.UtcNow.AddSeconds(cachePolicy.ttl)
                    });

                    break;
                }
            }
        }

        private class ResponseCache
        {
            public string ResponseText { get; set; }
            public DateTime Expiration { get; set; }
        }

        /// <summary>
        /// The default value has ttl 0, which turns off both cache lookup and cache storage. ttl is
        /// in seconds, because CacheResponse passes it to DateTime.AddSeconds.
        /// </summary>
        public struct CachePolicy
        {
            /// <summary>
            /// Time to live
            /// </summary>
            public int ttl;

            /// <summary>
            /// Max size of the cache
            /// </summary>
            public int count;

            /// <summary>
            /// Custom cache key, appended to the full path with queryparams to form the cache key
            /// </summary>
            public string customKey;
        }

        /// <summary>
        /// Returns null on a miss or an expired entry, and removes an expired entry as it goes.
        /// Expiration equal to the current time counts as expired. Get and Post treat an empty
        /// cached body as a miss too, because they test with IsNullOrEmpty.
        /// </summary>
        private static string CheckResponseCache(ApiNetworkRoute apiNetworkRoute, string endpoint, CachePolicy cachePolicy)
        {
            string responseText = null;

            if (responseCache.ContainsKey(apiNetworkRoute))
            {
                var networkRouteResponseCache = responseCache[apiNetworkRoute];
                string fullPathWithQueryParams = endpoint.ToLowerInvariant() + cachePolicy.customKey;
                if (networkRouteResponseCache.ContainsKey(fullPathWithQueryParams))
                {
                    if (networkRouteResponseCache[fullPathWithQueryParams].Expiration <= DateTime.UtcNow)
                    {
                        networkRouteResponseCache.Remove(fullPathWithQueryParams);
                    }
                    else
                    {
                        responseText = networkRouteResponseCache[fullPathWithQueryParams].ResponseText;
                    }
                }
            }

            return responseText;
        }

        /// <summary>
        /// Holds only what one HTTP send needs. Its onFailure is the HandleFailure wrapper built in
        /// Get or Post, not the caller's own callback.
        /// </summary>
        private struct CallNetworkParams
        {
            public string endpoint;
            public object toSend;
            public string requestMethod;
            public string authorizationToken;
            public Action<string> onSuccess;
            public Action<NetworkErrorInformation> onFailure;
            public List<FormDataFile> formDataFiles;

            public CachePolicy cachePolicy;
            public bool wasExplicitUserAction;
        }

        /// <summary>
        /// Returns as soon as the request is sent. AfterRequestHandler runs later, when the
        /// completed event fires.
        /// </summary>
        private static void CallNetworkAsynchronous(CallNetworkParams callNetworkParams, string jsonData, MimeType mimeType)
        {
            var request = CreateWebRequest(callNetworkParams.endpoint, jsonData, callNetworkParams.requestMethod, mimeType, callNetworkParams.authorizationToken, callNetworkParams.formDataFiles);

            request.SendWebRequest().completed += (async) =>
            {
                AfterRequestHandler(request, callNetworkParams.onSuccess, callNetworkParams.onFailure, callNetworkParams.cachePolicy);
            };
        }

        /// <summary>
        /// Polls isDone in an empty loop, which blocks the calling thread until the request
        /// finishes or times out. The callbacks therefore run before this method returns.
        /// </summary>
        private static void CallNetworkSynchronous(CallNetworkParams callNetworkParams, string jsonData, MimeType mimeType)
        {
            var request = CreateWebRequest(callNetworkParams.endpoint, jsonData, callNetworkParams.requestMethod, mimeType, callNetworkParams.authorizationToken, callNetworkParams.formDataFiles);

            request.SendWebRequest();

#pragma warning disable CS0642
            while (!request.isDone);
#pragma warning restore CS0642

            AfterRequestHandler(request, callNetworkParams.onSuccess, callNetworkParams.onFailure, callNetworkParams.cachePolicy);
        }

        /// <summary>
        /// A string is sent as is with text/plain, or as the multipart content when form files are
        /// given. Any other object goes through JsonUtility: as multipart when files exist,
        /// otherwise as JSON. Null gives an empty text/plain payload, so files go alone.
        /// </summary>
        private static string CraftPayload(out MimeType mimeType, object toSend = null, List<FormDataFile> formDataFiles = null)
        {
            // The mimeType chosen here only matters for raw bodies. For multipart requests,
            // CreateWebRequest builds the body and does not use it, so a string simply becomes the
            // "content" section.
            if (toSend != null && toSend is string)
            {
                mimeType = MimeType.TextPlain;
                return toSend as string;
            }

            if (toSend != null)
            {
                if (formDataFiles != null)
                {
                    mimeType = MimeType.FormData;
                }
                else
                {
                    mimeType = MimeType.ApplicationJson;
                }

                // The same JSON text serves as either the raw body or the multipart "content"
                // section.
                return JsonUtility.ToJson(toSend);
            }
            else
            {
                mimeType = MimeType.TextPlain;
                return string.Empty;
            }
        }

        /// <summary>
        /// The payload is built before the offline check, so serialization happens even when the
        /// call is then skipped.
        /// </summary>
        private static void CallNetwork(CallNetworkParams callNetworkParams, bool runAsync = false)
        {
            var payload = CraftPayload(out var mimeType, callNetworkParams.toSend, callNetworkParams.formDataFiles);

            AppManager.PlatformServices.IsNetworkOffline(callNetworkParams.wasExplicitUserAction, isOffline =>
            {
                NetworkOffline = isOffline;
                if (NetworkOffline)
                {
                    Log.Error(LogGroups.Network, $"No network connectivity - skipping backend call: {callNetworkParams.endpoint}");
                    // Passes a null request, which NetworkErrorInformation turns into response
                    // code -1 with isNetworkError true. The error then goes through HandleFailure
                    // to the caller's onFailure.
                    callNetworkParams.onFailure?.Invoke(new NetworkErrorInformation(null));
                    return;
                }

                if (!runAsync)
                {
                    CallNetworkSynchronous(callNetworkParams, payload, mimeType);
                }
                else
                {
                    CallNetworkAsynchronous(callNetworkParams, payload, mimeType);
                }
            });
        }

        /// <summary>
        /// Retries at most once per request. The didAuthorizationTokenRefresh flag is set on
        /// HandleFailure's own copy of the struct, and that copy is what the retry passes on, so a
        /// second auth failure falls through to onFailure. If the refresh itself fails, the
        /// original error is reported, not the refresh error.
        /// </summary>
        private static void HandleFailure(NetworkErrorInformation errorInformation, NetworkRequest input, string apiRootOverride, Action<NetworkRequest, string> onRetry)
        {
            if (errorInformation.IsAuthorizationTokenExpired() || errorInformation.IsAuthorizationHeaderError())
            {
                if (!input.didAuthorizationTokenRefresh)
                {
                    input.didAuthorizationTokenRefresh = true;
                    HadesNetworkCaller.GetAuthorizationToken(AnalyticsManager.ApiAuthorizationData, apiTokenData =>
                    {
                        HadesNetworkCaller.SetAuthorizationToken(apiTokenData.GetToken());
                        input.authorizationToken = HadesNetworkCaller.AuthorizationToken;
                        onRetry?.Invoke(input, apiRootOverride);
                    }, error =>
                    {
                        input.onFailure?.Invoke(errorInformation);
                    }, true, input.wasExplicitUserAction);
                    return;
                }
            }
            // A 503 or a timeout marks the network offline until the next CallNetwork check
            // overwrites the flag.
            if (errorInformation.IsServiceUnavailable() || errorInformation.IsTimeout())
            {
                NetworkOffline = true;
            }

            input.onFailure?.Invoke(errorInformation);
        }

        /// <summary>
        /// Passed by value. route, routeParam, version and apiRootOverride build the endpoint
        /// through GetApiRoute. Only Post sends toSend and formDataFiles; Get ignores them.
        /// runAsync defaults to false, which gives the blocking path.
        /// </summary>
        public struct NetworkRequest
        {
            public ApiNetworkRoute route;
            public string apiKey;
            public string authorizationToken;
            public bool didAuthorizationTokenRefresh;
            public object toSend;
            public string routeParam;
            public string version;
            public Action<string> onSuccess;
            public Action<NetworkErrorInformation> onFailure;
            public bool runAsync;
            public List<FormDataFile> formDataFiles;

            public CachePolicy cachePolicy;
            public bool wasExplicitUserAction;
        }

        /// <summary>
        /// A cache hit calls onSuccess right away, with no offline check. Otherwise the request
        /// goes out as a GET with no body. Get passes itself as the retry target, so a refreshed
        /// token re-runs the whole method, including the cache check.
        /// </summary>
        public static void Get(NetworkRequest input, string apiRootOverride = "")
        {
            var endpoint = input.route.GetApiRoute(input.routeParam, input.version, apiRootOverride);
            string responseText = null;
            if(input.cachePolicy.ttl > 0)
            {
                responseText = CheckResponseCache(input.route, endpoint, input.cachePolicy);
            }
            
            if (!string.IsNullOrEmpty(responseText))
            {
                input.onSuccess?.Invoke(responseText);
            }
            else
            {
                CallNetwork(new CallNetworkParams()
                {
                    endpoint = endpoint,
                    requestMethod = UnityWebRequest.kHttpVerbGET,
                    authorizationToken = input.authorizationToken,
                    onSuccess = input.onSuccess,
                    onFailure = errorInformation => HandleFailure(errorInformation, input, apiRootOverride, Get),
                    cachePolicy = input.cachePolicy,
                    wasExplicitUserAction = input.wasExplicitUserAction,
                }, input.runAsync);
            }
        }

        /// <summary>
        /// Follows the same flow as Get, but sends toSend and formDataFiles, and passes Post as the
        /// retry target. The cache key does not include the body, so with ttl above 0, posts to the
        /// same URL with different bodies share one entry unless their customKey differs.
        /// </summary>
        public static void Post(NetworkRequest input, string apiRootOverride = "")
        {
            var endpoint = input.route.GetApiRoute(input.routeParam, input.version, apiRootOverride);
            string responseText = null;
            if(input.cachePolicy.ttl > 0)
            {
                responseText = CheckResponseCache(input.route, endpoint, input.cachePolicy);
            }

            if (!string.IsNullOrEmpty(responseText))
            {
                input.onSuccess?.Invoke(responseText);
            }
            else
            {
                CallNetwork(new CallNetworkParams()
                {
                    endpoint = endpoint,
                    toSend = input.toSend,
                    requestMethod = UnityWebRequest.kHttpVerbPOST,
                    authorizationToken = input.authorizationToken,
                    onSuccess = input.onSuccess,
                    onFailure = errorInformation => HandleFailure(errorInformation, input, apiRootOverride, Post),
                    formDataFiles = input.formDataFiles,
                    cachePolicy = input.cachePolicy,
                    wasExplicitUserAction = input.wasExplicitUserAction,
                }, input.runAsync);
            }
        }
    }
}
