/*
 * Serializable data for a connection notice: a title and content, each with an alignment value, a
 * creation tick, and a type that tells a plain notice from a connection ban.
 */
using System;

namespace urVitaLauncher
{
    /// <summary>
    /// 접속 공지 데이터
    /// </summary>
    [Serializable]
    public class ConnectNoti
    {
        public NotiType notiType;
        public string title;
        public int aligmentTitle;

        public string content;
        public int aligmentContent;

        public long generateTick;

        public enum NotiType
        {
            Noti,
            ConnectBan
        }
    }
}
