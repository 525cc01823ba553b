/*
 * Copies a failed UnityWebRequest into a value that stays usable after the request is disposed,
 * and classifies it with checks on the response code and the API error message. A null request
 * stands for a call skipped for lack of network. HandleFailure in NetworkCaller uses the token,
 * header, 503 and timeout checks. GetResponseLocalizationKey turns the same checks into a message
 * key.
 */
using UnityEngine;
using UnityEngine.Networking;
using LansaLix.Logging;

namespace LansaLix.Networking
{
    public struct NetworkErrorInformation
    {
        public const string TokenExpiredErrorMessage = "token expired";
        private const string TokenSteamAuthenticationErrorMessage = "steam authentication";
        public const string InvalidGameVersionErrorMessage = "game version";
        private const string ChallengeStartTimePassed = "start time has passed";
        private const string AuthorizationHeaderErrorMessage = "authorization header";
        private const int RESPONSE_CODE_NO_NETWORK = -1;

        public readonly long responseCode;
        public readonly bool isHttpError;
        public readonly bool isNetworkError;
        public readonly string response;
        public readonly ApiErrorData apiErrorData;

        /// <summary>
        /// With a null request the result has code -1, isHttpError false, isNetworkError true, an
        /// empty response and no apiErrorData, so IsNoNetworkConnectivity returns true. A body that
        /// fails to parse is logged as a warning and leaves apiErrorData null.
        /// </summary>
        public NetworkErrorInformation(UnityWebRequest request)
        {
            responseCode = request?.responseCode ?? RESPONSE_CODE_NO_NETWORK;
            isHttpError = request?.isHttpError ?? false;
            isNetworkError = request?.isNetworkError ?? true;
            // response holds the UnityWebRequest error text, not the body. The body is used only
            // to fill apiErrorData.
            response = request?.error != null ? string.Copy(request.error) : string.Empty;
            apiErrorData = null;

            try
            {
                if (request != null)
                {
                    apiErrorData = JsonUtility.FromJson<ApiErrorData>(request.downloadHandler.text);
                }
            }
            catch (System.Exception exception)
            {
                Log.Warning(LogGroups.Network, $"Could not parse API error response data: {request.downloadHandler?.text}\n\n{exception}");
            }
        }

        public bool IsNoNetworkConnectivity()
        {
            return responseCode == RESPONSE_CODE_NO_NETWORK || isNetworkError;
        }

        public bool IsAuthorizationTokenExpired()
        {
            // This check and the other message checks are case-insensitive substring tests. They
            // return false when there is no parsed error data or no message, and a message of
            // "Token Expired: retry" matches.
            return apiErrorData?.GetMessage()?.ToLowerInvariant().Contains(TokenExpiredErrorMessage) == true;
        }

        public bool IsSteamAuthenticationFailure()
        {
            return apiErrorData?.GetMessage()?.ToLowerInvariant().Contains(TokenSteamAuthenticationErrorMessage) == true;
        }

        public bool HasChallengeStartTimePassed()
        {
            return apiErrorData?.GetMessage()?.ToLowerInvariant().Contains(ChallengeStartTimePassed) == true;
        }

        public bool IsAuthorizationHeaderError()
        {
            return apiErrorData?.GetMessage()?.ToLowerInvariant().Contains(AuthorizationHeaderErrorMessage) == true;
        }

        public bool IsInvalidGameVersionError()
        {
            return apiErrorData?.GetMessage()?.ToLowerInvariant().Contains(InvalidGameVersionErrorMessage) == true;
        }

        public bool IsDataNotFound()
        {
            return responseCode == 404L;
        }

        public bool IsServiceUnavailable()
        {
            return responseCode == 503L;
        }

        public bool IsTimeout()
        {
            // Counts as a timeout on a 504, or when the error text contains "Request timeout" with
            // exactly that casing.
            return responseCode == 504L || (response != null && response.Contains("Request timeout"));
        }

        public bool AllowSaveRetry()
        {
            // Every code except 400 and 500 allows a retry, including -1 and 2xx codes.
            return (responseCode != 400L) && (responseCode != 500L);
        }

        /// <summary>
        /// The checks run in order, so an outdated game version takes priority over a timeout. For
        /// example, a 504 gives Message_Network_ConnectionCheck, a 500 gives
        /// Message_Network_ServerError, and a 404 returns the fallback, which is null by default.
        /// </summary>
        public string GetResponseLocalizationKey(string defaultFallbackKey = null)
        {
            if(this.IsInvalidGameVersionError())
            {
                return "Message_UpdateRequired";
            }
            if(this.IsTimeout() || this.IsNoNetworkConnectivity())
            {
                return "Message_Network_ConnectionCheck";
            }
            if(this.IsServiceUnavailable() || responseCode == 500L)
            {
                return "Message_Network_ServerError";
            }

            return defaultFallbackKey;
        }
    }
}
