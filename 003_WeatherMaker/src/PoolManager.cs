/*
 * Recycles scene objects through two lists the caller owns: pool holds inactive spares and gos
 * holds objects in use. CreateFromPool takes a spare or loads a new prefab, then tracks, activates
 * and parents it; RemoveToPool and RemoveToPoolGo deactivate an object, move it under a holding
 * parent and shift it back into pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏对象池管理器，用于缓存和管理游戏对象
/// 通过重用已创建的对象来优化性能
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager _Instance;
    private void Awake()
    {
        _Instance = this;
    }
    /// <summary>
    /// 创建对象池列表
    /// </summary>
    /// <returns>新创建的游戏对象列表</returns>
    public List<GameObject> CreateList()
    {
        List<GameObject> temp = new List<GameObject>();
        return temp;
    }
    /// <summary>
    /// 从对象池中创建或获取游戏对象
    /// 优先从池中获取，若池为空则新创建
    /// </summary>
    /// <param name="pool">对象池列表</param>
    /// <param name="gos">已创建对象的列表</param>
    /// <param name="parent">父对象</param>
    /// <param name="abname">资源名称</param>
    /// <returns>创建或获取的游戏对象</returns>
    public GameObject CreateFromPool(List<GameObject> pool, List<GameObject> gos, Transform parent, string abname)
    {
        GameObject go;
        if (pool.Count > 0)
        {
            // Spares are taken from the front while returns are appended, so the longest-idle
            // object is reused first.
            go = pool[0];
            pool.RemoveAt(0);
        }
        else
        {
            // Only reached on an empty pool; the prefab comes from the prefabs asset bundle.
            go = Instantiate(ABLoad._Instance.AssetBundleLoad("prefabs", abname));
        }

        if (go != null)
        {
            gos.Add(go);
            go.SetActive(true);
            // A null parent leaves the object under whatever it was attached to.
            if (parent != null)
            {
                go.transform.SetParent(parent);
            }
        }
        else
        {
            SystemHelp._Instance.DebugError("创建的物体为null");
        }

        return go;
    }
    /// <summary>
    /// 将对象移入对象池
    /// 最先进入池中的对象
    /// </summary>
    /// <param name="pool">对象池列表</param>
    /// <param name="gos">已创建对象的列表</param>
    /// <param name="parent">父对象</param>
    /// <returns>被移入对象池的对象</returns>
    public GameObject RemoveToPool(List<GameObject> pool, List<GameObject> gos, Transform parent)
    {
        GameObject go = null;
        if (gos.Count > 0)
        {
            // gos grows by appending, so index 0 is the oldest object still in use: after creating
            // A then B, this returns A. An empty gos returns null and changes nothing.
            go = gos[0];
            go.SetActive(false);
            go.transform.SetParent(parent);
            pool.Add(go);
            gos.RemoveAt(0);
        }

        return go;

    }
    /// <summary>
    /// 将指定的游戏对象移入对象池
    /// </summary>
    /// <param name="pool">对象池列表</param>
    /// <param name="gos">已创建对象的列表</param>
    /// <param name="parent">父对象</param>
    /// <param name="go">需要移入对象池的游戏对象</param>
    public void RemoveToPoolGo(List<GameObject> pool, List<GameObject> gos, Transform parent, GameObject go)
    {
        go.SetActive(false);
        go.transform.SetParent(parent);
        pool.Add(go);
        gos.Remove(go);
    }
}
