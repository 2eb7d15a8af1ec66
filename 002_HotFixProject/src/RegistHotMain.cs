/*
 * Entry point that adds a logging test behaviour and the GameManager to a given GameObject; adding
 * GameManager starts its Awake setup.
 */
using UnityEngine;

namespace HotFix_Project
{
public class RegistHotMainBeHaviour : MonoBehaviour
{
    private void Awake()
    {
        Debug.LogError("Awake 测试");
    }

    private void OnEnable()
    {
        Debug.Log("OnEnable");
    }

    void Start () 
    {
        Debug.LogError("start 初始化");
    }
	
	void Update ()
    {
      
    }
}

public class RegistHotMain
{

    public static void Initialize(GameObject go)
    {
        go.AddComponent<RegistHotMainBeHaviour>();
        go.AddComponent<GameManager>();
    }
}
}
