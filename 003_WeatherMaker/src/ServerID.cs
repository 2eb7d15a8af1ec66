using System;
using UnityEngine;

public class ServerID 
{
    /// <summary>
    /// 区服务器
    /// </summary>
    public const Int32 ZoneServer = 1;
}
