using UnityEngine;

/// <summary>
/// 特效基类
/// 用于控制游戏中的特效播放和管理
/// </summary>
public class JHEffect : MonoBehaviour
{
    // 特效类型
    public string _Type = "";
    // 结束动画名称
    public string _EndName = "";
    // 预制体名称
    public string _PrefabsName = "";
    // 结束索引
    public int _EndIndex = 0;
    // 动画组件
    private Animator _Ani;

    // 动画状态信息
    private AnimatorStateInfo animatorInfo;

    /// <summary>
    /// 初始化时获取动画组件
    /// </summary>
    private void Awake()
    {
        _Ani = GetComponent<Animator>();
    }

    /// <summary>
    /// 启用时的初始化
    /// </summary>
    private void OnEnable()
    {
    }
    /// <summary>
    /// 每帧更新方法
    /// </summary>
    private void Update()
    {
        // Polled every frame on layer _EndIndex. Once the state named _EndName is reached, the
        // object returns itself to the pool.
        animatorInfo = _Ani.GetCurrentAnimatorStateInfo(_EndIndex);
        if (animatorInfo.IsName(_EndName))
        {
            PlayEnd();
        }
    }

    /// <summary>
    /// 播放结束的处理
    /// </summary>
    private void PlayEnd()
    {
        _Ani.SetBool("End", true);
        // Deactivating first stops Update, so PlayEnd runs only once per activation.
        gameObject.SetActive(false);
        JHEffectManager._Instance.AddPool(gameObject);
        Debug.Log("yanzi结束播放");
    }
}
