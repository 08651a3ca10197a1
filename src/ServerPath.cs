/*
 * Holds the game server's base address as one shared constant.
 */
using UnityEngine;

public class ServerPath
{
    public const string Path = "http://game-server.example/";
}
