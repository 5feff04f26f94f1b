/*
 * Serializable holders for a launcher patch version with its hash, and for typed launcher
 * messages.
 */
using System;

[Serializable]
public class LauncherPatch
{
    public string version;
    public long hash;
}

[Serializable]
public class LauncherMsg
{
    public LauncherMsgType Type;
    public string content;
}
