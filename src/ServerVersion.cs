/*
 * A ScriptableObject holding one int, serverVersion.
 */
using UnityEngine;

public class ServerVersion : ScriptableObject
{
    public int serverVersion;
}
