/*
 * Serializable records for per-platform client versions, a config list of server endpoints and
 * download or web URLs, and a patch list of files with hash and size. IP_Port holds two ip/port
 * pairs and supports value comparison, partial overwrite from another instance, and copying.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class VersionData
{
    public string version_mobile;
    public string version_pc;
}

[Serializable]
public class ConfigList
{
    public string version; // 버전이 다르면 이 파일을 새로 받아야함.
    public IP_Port iP_Port;
    public string downloadUrlAS;
    public string downloadUrlMS;
    public string downloadUrlBooth;
    public string donwloadUrlEvent;
    public string downloadUrlDocument;
    public string addressWebUrl;
    public string inviteUrl;
    public string termsOfServiceUrl;
    public string privacyPolicyUrl;
}

[Serializable]
public class PatchList
{
    public List<PatchItem> patchItems;
}

[Serializable]
public class PatchItem
{
    public string pathName;
    public long hash;
    public long fileSize;
}

[Serializable]
public class IP_Port
{
    public string _LS_ip;
    public int _LS_port;

    public string _WS_ip;
    public int _WS_port;

    public override string ToString()
    {
        return string.Format("_LS_ip : {0}, _LS_port : {1} _WS_ip : {2}, _WS_port : {3}", _LS_ip, _LS_port, _WS_ip, _WS_port);
    }

    /// <summary>
    /// Compares all four fields by value when obj is an IP_Port; for anything else it falls back to
    /// object reference equality.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as IP_Port;

        if (other != null)
        {
            return _LS_ip == other._LS_ip && _LS_port == other._LS_port && _WS_ip == other._WS_ip && _WS_port == other._WS_port;

        }

        return base.Equals(obj);
    }

    /// <summary>
    /// Overwrites only the values that are set: a null or empty ip, or a port of 0, in the argument
    /// keeps the current field.
    /// </summary>
    public void SetIpPort(IP_Port iP_Port)
    {
        if (!string.IsNullOrEmpty(iP_Port._LS_ip))
            _LS_ip = iP_Port._LS_ip;
        if (!string.IsNullOrEmpty(iP_Port._WS_ip))
            _WS_ip = iP_Port._WS_ip;
        if (iP_Port._LS_port != 0)
            _LS_port = iP_Port._LS_port;
        if (iP_Port._WS_port != 0)
            _WS_port = iP_Port._WS_port;
    }

    /// <summary>
    /// Builds a separate instance with the same four values, so a later SetIpPort on one does not
    /// change the other.
    /// </summary>
    public IP_Port CopyTo()
    {
        var copy = new IP_Port();
        copy._LS_ip = _LS_ip;
        copy._LS_port = _LS_port;
        copy._WS_ip = _WS_ip;
        copy._WS_port = _WS_port;
        return copy;
    }
}
