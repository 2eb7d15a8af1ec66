using System;
using UnityEngine;

/// <summary>
/// Checks the resource list on the CDN and downloads what is new. (Issue 8.)
/// </summary>
public class ResUpdate : MonoBehaviour
{
    public void DownLoadRes()
    {
        throw new NotImplementedException();
    }
}
