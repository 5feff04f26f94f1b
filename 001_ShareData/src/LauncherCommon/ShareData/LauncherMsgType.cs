/// <summary>
/// Message kinds carried in LauncherMsg.Type alongside its content string.
/// </summary>
[System.Serializable]
public enum LauncherMsgType
{
    Notice = 0,
    String = 1,
    Kick = 2,
    Mode = 3,
    SessionUse = 4,
}
