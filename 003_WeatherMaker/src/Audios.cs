/*
 * Tags a sound object as background or effect and, when _EndType is 1, destroys it one second
 * after its AudioSource stops playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Audios : MonoBehaviour
{
    /// <summary>
    /// 类型: 0背景，1音效
    /// </summary>
    public int _AudioType;
    /// <summary>
    /// 到结束自动销毁：0,1
    /// </summary>
    public int _EndType;
    /// <summary>
    /// 音频组件
    /// </summary>
    AudioSource _AudioSource;
    void Start()
    {
        _AudioSource = GetComponent<AudioSource>();
        // AudioManager sets _EndType right after instantiating, before this Start runs.
        if (_EndType == 1)
        {
            StartCoroutine(DestorySelfIE());
        }
    }

    IEnumerator DestorySelfIE()
    {
        yield return new WaitUntil(() => !_AudioSource.isPlaying);
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
    }

}
