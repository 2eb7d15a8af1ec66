/*
 * Spawns a click effect at each left-mouse press, using the Click prefab loaded from the
 * prefabsmovies bundle in Awake. Effects are reused from _Pool, which ScreenClickEffectPanel
 * refills when an effect finishes. A new child instance is made only when the pool is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenClickEffectManager : MonoBehaviour
{
    //单例
    public static ScreenClickEffectManager _Instance;
    //使用贴图
    public GameObject _Pre;
    GameObject _Panel;
    public List<GameObject> _Pool = new List<GameObject>();
    //世界坐标
    Vector2 _Pos;
    

    void Awake()
    {
        _Instance = this;
        _Pre = ABLoad._Instance.AssetBundleLoad("prefabsmovies", "Click");
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // The Stage Camera is looked up by name on every click, and the z component is dropped
            // when the result is stored in the Vector2.
            _Pos = GameObject.Find("Stage Camera").GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));//由屏幕坐标转换成世界坐标
            if (_Pool.Count > 0)
            {
                _Pool[0].gameObject.transform.position = _Pos;
                _Pool[0].SetActive(true);
                _Pool.RemoveAt(0);
            }
            else
            {
                
                if (_Pre)
                {
                    _Panel = Instantiate(_Pre, _Pos, Quaternion.identity);
                    _Panel.transform.SetParent(this.transform);
                }
            }
        }
    }
}
