/*
 * Plays background music and sound effects, each as a new instance of the Music prefab from the
 * prefabs bundle, parented under this object and tagged through its Audios component. Two
 * switches, _IsBGM and _IsEffect, gate creation and are stored in PlayerPrefs under VolumeBGM and
 * VolumeEffect, with 0 meaning on and 1 meaning off. The mute methods write the preference and
 * stop what is already playing, while the create methods return null without loading anything when
 * the matching switch is off. Clips come from ABLoad.AssetBundleLoadAudioClip, so its failures
 * show up here as a null clip and a logged error.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{

    private GameObject _Music;

    /// <summary>
    /// Holds the object made by CreateBGM; MuteBGM and CancelMuteBGM pause and play it instead of
    /// creating a new one.
    /// </summary>
    public GameObject _BGM = null;

    public bool _IsBGM;

    public bool _IsEffect;

    /// <summary>
    /// Set in Awake; other scripts reach the manager through it.
    /// </summary>
    public static AudioManager _Instance;


    private void Awake()
    {
        _Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        InitMute();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void InitMute()
    {
        // GetInt returns 0 for a key never saved, so on first run both switches start on; a stored
        // 1 turns the switch off.
        _IsBGM = PlayerPrefs.GetInt("VolumeBGM") != 0 ? false : true;
        _IsEffect = PlayerPrefs.GetInt("VolumeEffect") != 0 ? false : true;
    }

    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void MuteBGM()
    {
        PlayerPrefs.SetInt("VolumeBGM", 1);
        _IsBGM = false;
        if (_BGM != null)
        {
            // Paused rather than destroyed, so turning music back on reuses the same source
            // without reloading the clip.
            _BGM.GetComponent<AudioSource>().Pause();
        }
    }
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void CancelMuteBGM(string abName, string obName)
    {
        PlayerPrefs.SetInt("VolumeBGM", 0);
        // Set before CreateBGM is called, since CreateBGM returns null while the switch is off.
        _IsBGM = true;
        if (_BGM != null)
        {
            _BGM.GetComponent<AudioSource>().Play();
        }
        else
        {
            CreateBGM(abName, obName);
        }
    }

    /// <summary>
    /// 关闭所有音效
    /// </summary>
    public void MuteEffectSound()
    {
        PlayerPrefs.SetInt("VolumeEffect", 1);
        _IsEffect = false;
        // Destroys every active Audios object of type 1, which covers both one-shot and looping
        // effects; background music (type 0) keeps playing.
        Audios[] bbs = FindObjectsOfType<Audios>();
        for (int j = 0; j < bbs.Length; j++)
        {
            if (bbs[j]._AudioType == 1)
            {
                Destroy(bbs[j].gameObject);
            }
        }
    }

    /// <summary>
    /// 播放所有音效
    /// </summary>
    public void CancelMuteEffectSound()
    {
        PlayerPrefs.SetInt("VolumeEffect", 0);
        // Only new effects are affected; ones destroyed by MuteEffectSound are not recreated.
        _IsEffect = true;
    }

    /// <summary>
    /// 创建背景声音
    /// </summary>
    /// <param name="abName"></param>
    /// <param name="obName"></param>
    public GameObject CreateBGM(string abName, string obName)
    {

        if (!_IsBGM)
        {
            return null;
        }

        AudioClip obclip = ABLoad._Instance.AssetBundleLoadAudioClip(abName, obName);
        if (obclip == null)
        {
            SystemHelp._Instance.DebugError("Error:" + abName + "," + obName + "的文件为空");
            return null;
        }
        _BGM = CreateMusic();
        if (_BGM != null)
        {
            var _As = _BGM.GetComponent<AudioSource>();
            if (_As != null)
            {
                _As.clip = obclip;
                _As.Play();
                _As.loop = true;
                // Type 0 keeps it out of MuteEffectSound, and end type 0 keeps Audios from
                // destroying it when playback stops.
                _As.GetComponent<Audios>()._AudioType = 0;
                _As.GetComponent<Audios>()._EndType = 0;
                _BGM.transform.SetParent(transform);
            }
            else
            {
                SystemHelp._Instance.DebugError("Error:此AudioSource为空");
            }
            return _BGM;
        }
        else
        {
            SystemHelp._Instance.DebugError("Error:此BGM为空");
            return null;
        }

    }


    /// <summary>
    /// 创建一个音效
    /// </summary>
    /// <param name="abName"></param>
    /// <param name="obName"></param>
    public GameObject CreateEffectSound(string abName, string obName)
    {

        if (!_IsEffect)
        {
            return null;
        }
        AudioClip obclip = ABLoad._Instance.AssetBundleLoadAudioClip(abName, obName);
        if (obclip == null)
        {
            SystemHelp._Instance.DebugError("Error:" + abName + "," + obName + "的文件为空");
            return null;
        }
        GameObject go = CreateMusic();
        if (go != null)
        {
            var _As = go.GetComponent<AudioSource>();
            if (_As != null)
            {
                // PlayOneShot leaves the source's clip unset; end type 1 makes Audios destroy the
                // object about a second after the source stops playing.
                _As.PlayOneShot(obclip);
                // These fields are set in the same frame as Instantiate, before Audios.Start reads
                // _EndType.
                _As.GetComponent<Audios>()._AudioType = 1;
                _As.GetComponent<Audios>()._EndType = 1;
                go.transform.SetParent(transform);
            }
            else
            {
                SystemHelp._Instance.DebugError("Error:此go.AudioSource为空");
            }
            return go;
        }
        else
        {
            SystemHelp._Instance.DebugError("Error:此go为空");
            return null;
        }
    }

    /// <summary>
    /// 创建一个循环音效
    /// </summary>
    /// <param name="abName"></param>
    /// <param name="obName"></param>
    public GameObject CreateLoopSound(string abName, string obName)
    {
        if (!_IsEffect)
        {
            return null;
        }
        AudioClip obclip = ABLoad._Instance.AssetBundleLoadAudioClip(abName, obName);
        if (obclip == null)
        {
            SystemHelp._Instance.DebugError("Error:" + abName + "," + obName + "的文件为空");
            return null;
        }
        GameObject go = CreateMusic();
        if (go != null)
        {
            var _As = go.GetComponent<AudioSource>();
            if (_As != null)
            {
                _As.clip = obclip;
                _As.Play();
                // Looping with end type 0, so it plays until destroyed; being type 1,
                // MuteEffectSound removes it.
                _As.loop = true;
                _As.GetComponent<Audios>()._AudioType = 1;
                _As.GetComponent<Audios>()._EndType = 0;
                go.transform.SetParent(transform);
            }
            else
            {
                SystemHelp._Instance.DebugError("Error:此go.AudioSource为空");
            }
            return go;
        }
        else
        {
            SystemHelp._Instance.DebugError("Error:此go为空");
            return null;
        }
    }

    /// <summary>
    /// 创建一个声音
    /// </summary>
    /// <param name="abName"></param>
    /// <param name="obName"></param>
    /// <param name="audioType">音效类型</param>
    /// <param name="endType">到结束自动销毁</param>
    public GameObject CreateSound(string abName, string obName, int audioType, int endType)
    {
        // Checks only the effect switch, whatever audioType is given.
        if (!_IsEffect)
        {
            return null;
        }
        AudioClip obclip = ABLoad._Instance.AssetBundleLoadAudioClip(abName, obName);
        if (obclip == null)
        {
            SystemHelp._Instance.DebugError("Error:" + abName + "," + obName + "的文件为空");
            return null;
        }
        GameObject go = CreateMusic();
        if (go != null)
        {
            var _As = go.GetComponent<AudioSource>();
            if (_As != null)
            {
                // The clip is assigned but not started, so the caller must play it.
                _As.clip = obclip;
                _As.GetComponent<Audios>()._AudioType = audioType;
                _As.GetComponent<Audios>()._EndType = endType;
                go.transform.SetParent(transform);
            }
            else
            {
                SystemHelp._Instance.DebugError("Error:此go.AudioSource为空");
            }
            return go;
        }
        else
        {
            SystemHelp._Instance.DebugError("Error:此go为空");
            return null;
        }
    }

    /// <summary>
    /// 创建一个音符实例
    /// </summary>
    public GameObject CreateMusic()
    {
        if (_Music == null)
        {
            // The prefab is loaded once and kept; each call then makes a new instance of it.
            _Music = ABLoad._Instance.AssetBundleLoad("prefabs", "Music");
        }
        return Instantiate(_Music);
    }
}
