/*
 * Carries one serialized error message, read through GetMessage.
 */
using UnityEngine;

public class ApiErrorData
{
    [SerializeField]
    private string message;

    public string GetMessage()
    {
        return message;
    }
}
