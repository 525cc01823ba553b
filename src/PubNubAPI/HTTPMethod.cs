namespace PubNubAPI
{
    /// <summary>
    /// HTTPMethod is an enum class that defines the HTTP method to be used by an API endpoint
    /// </summary>
    public enum HTTPMethod
    {
        /// <summary>
        /// HTTP verbs available to endpoints.
        /// </summary>
        Get,
        Post,
        Delete,
        Patch
    }
}
