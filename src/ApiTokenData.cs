/*
 * Wraps one serialized token string, read through GetToken.
 */
using UnityEngine;

public class ApiTokenData
{
    [SerializeField]
    private string token;

    public string GetToken()
    {
        return token;
    }
}
