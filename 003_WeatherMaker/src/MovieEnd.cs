/*
 * Caches the Animator in Awake, then copies its base-layer state into animatorInfo every frame.
 */
using UnityEngine;

public class MovieEnd : MonoBehaviour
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
    }
}
