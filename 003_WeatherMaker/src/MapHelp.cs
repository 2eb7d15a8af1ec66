using UnityEngine;
using DigitalRuby.WeatherMaker;

/// <summary>
/// 地图帮助类，用于管理游戏场景中的地图元素
/// 包括对象池、地图父对象、玩家相机等场景管理功能
/// </summary>
public class MapHelp : MonoBehaviour
{
    // 对象池父对象
    public Transform _PoolParent;
    // 地图根节点
    public Transform _MapParent;    
    // 地图子节点数组
    public Transform[] _Parents = new Transform[] { };
    // 基础地图父对象
    public Transform _BaseParent;
    // 其他对象父对象
    public Transform _OtherParent;
    // NPC父对象
    public Transform _NPCParent;
    // 玩家对象
    public Transform _Player;
    // 相机对象
    public Transform _Camera;

    // 地图 ID 名称
    public string _MapIdName = "Map";
    // 地图名称
    public string _MapName = "嘉兴城";
    // 地图类型
    public string _MapType = "City";
    // 起始地图块序号
    public int _StartBlock = 1;
    // 地图 ID
    public int _MapId;
    // 额外参数数组
    public string[] _OtherPara = new string[] { };

    /// <summary>
    /// Optional. Start only initialises the weather when this is assigned.
    /// </summary>
    public WeatherMakerScript _Weather;
    public int _LCount = 0;
    public int _WCount = 0;


    // Start is called before the first frame update
    void Start()
    {
        if (_Weather!=null)
        {
            _Weather.InitStart();
        }
    }
}
