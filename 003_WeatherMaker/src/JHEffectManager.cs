/*
 * Spawns randomly chosen effect prefabs and recycles them through one globally reachable instance.
 * Names registered with InitPrefabsName form the choice list; Create picks one, reuses a pooled
 * object carrying that name or instantiates a new one, and finished effects come back through
 * AddPool. ChangeMap empties both lists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏特效管理器
/// 负责管理和创建各种游戏特效
/// </summary>
public class JHEffectManager : MonoBehaviour
{
    public static JHEffectManager _Instance;

    private void Awake()
    {
        _Instance = this;
    }


    private void Update()
    {
        
    }

    public List<GameObject> _Pool = new List<GameObject>();

    public void AddPool(GameObject obj)
    {
        _Pool.Add(obj);
    }

    public void ChangeMap()
    {
        _PreName.Clear();
        foreach (var item in _Pool)
        {
            Destroy(item);
        }

        _Pool.Clear();
    }


    public List<string> _PreName = new List<string>();
    public void InitPrefabsName(string name)
    {
        _PreName.Add(name);
    }

    public GameObject Create()
    {
        if(_PreName.Count<= 0)
        {
            return null;
        }
        // The int overload of Random.Range excludes its upper bound, so three registered names
        // give an index of 0, 1 or 2; a name registered twice is twice as likely to be picked.
        int index = Random.Range(0, _PreName.Count);
        string name = _PreName[index];
        int haveIndex = -1;

        int count = _Pool.Count;
        GameObject go = null;
        if (_Pool.Count > 0)
        {

            for (int i = 0; i < count; i++)
            {
                // Matches on the name stamped onto the object when Create instantiated it.
                if (_Pool[i].GetComponent<JHEffect>()._PrefabsName == name)
                {
                    haveIndex = i;
                    break;
                }
            }
        }
        if (haveIndex == -1)
        {
            go = Instantiate(ABLoad._Instance.AssetBundleLoad("prefabsmovies", name));
            go.transform.SetParent(transform);
            go.GetComponent<JHEffect>()._PrefabsName = name;

            go.SetActive(false);
            go.SetActive(true);
        }
        else
        {
            go = _Pool[haveIndex];
            go.SetActive(true);
            _Pool.RemoveAt(haveIndex);
        }

        return go;
    }
}
