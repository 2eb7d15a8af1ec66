/*
 * Returns a click effect to ScreenClickEffectManager's pool once its Click state has played past
 * its end, that is, once normalizedTime is above 1.
 */
using UnityEngine;

public class ScreenClickEffectPanel : MonoBehaviour
{

    Animator _Ani;
    AnimatorStateInfo animatorInfo;
    void Awake()
    {
        _Ani = GetComponent<Animator>();
    }
    void Update()
    {
        animatorInfo = _Ani.GetCurrentAnimatorStateInfo(0);
        if (animatorInfo.normalizedTime>1&&animatorInfo.IsName("Click"))
        {
            ClipPlayEnd();
        }
    }
    //将使用后的对象放到池子中
    void ClipPlayEnd()
    {
        // Deactivating the object stops Update, so it is added to the pool only once per play.
        gameObject.SetActive(false);
        ScreenClickEffectManager._Instance._Pool.Add(gameObject);
    }
}
