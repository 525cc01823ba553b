/*
 * Gets a token for an HTTP verb and URL, delivered to onSuccess.
 */
using System;

public interface IXSTSTokenFactory
{
    void GetToken(string httpVerb, string url, Action<string> onSuccess);
}
