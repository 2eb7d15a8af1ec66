/*
 * Coordinates two kinds of battle presentation. FairyGUI panels queued by Insert are shown one
 * after another by the NotWait coroutine, each spaced by a parsed delay and drawn from a
 * GameObject pool. Spine requests queued by AddSpineAnimation are dequeued by StartPlayAnimation
 * and played on the player or enemy BattleSpineEvent, together with an optional pooled effect
 * skeleton. SpinePlayEnd starts the next request once neither side holds an _Info, and it reports
 * the end to the Lua global CallBackSpineEnd. InitSpineEvent must register both sides before
 * playback, and StopAllCor resets every queue and pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using XLua;
using FairyGUI;
using Spine.Unity;
using Spine.Unity.AttachmentTools;

/// <summary>
/// One queued Spine request, holding the acting side, the animation name and an effect asset name
/// (empty means no effect). It also carries values handed to BattleSpineEvent.PlayAnimation along
/// with the request.
/// </summary>
[Serializable]
[LuaCallCSharp(GenFlag.No)]
public class SpineInfo2
{
    public bool _IsPlayer = false;
    public string _AniName;
    public string _Effect;
    public string _OtherFunction;
    public bool _RmHit = false;
    public void Set(bool isplayer, string na, string effect, bool hit, string otherFunction)
    {
        _IsPlayer = isplayer;
        _AniName = na;
        _Effect = effect;
        _RmHit = hit;
        _OtherFunction = otherFunction;
    }
}

///战斗演出管理器
[Hotfix]
public class BattleEffectManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several instances exist, the last one to wake is used.
    /// </summary>
    public static BattleEffectManager _Instance;

    /// <summary>
    /// Page indexes that BattleEffect.SetInfo plays as movie clips instead of transitions.
    /// </summary>
    public List<int> _MovieClip = new List<int>();

    [LuaCallCSharp(GenFlag.No)]
    public class Info
    {
        public bool _IsPlayer;
        public int _Index;
        public string _Url = "";
        public string _Msg = "";
        public string _Url2 = "";
        public float _Speed;
        public string _Nextfunc = "";
        public string _Bgm = "";
        public void Set(bool isPlayer, int index, string url, string msg, string url2, float speed, string nextFunction, string bgm)
        {
            _IsPlayer = isPlayer;
            _Index = index;
            _Url = url;
            _Msg = msg;
            _Url2 = url2;
            _Speed = speed;
            _Nextfunc = nextFunction;
            _Bgm = bgm;
        }
    }

    /// <summary>
    /// Hidden panel objects kept for reuse by CreateEffect.
    /// </summary>
    public List<GameObject> _Pool = new List<GameObject>();
    /// <summary>
    /// Panels currently shown; BattleEffect.ClipPlayEnd removes each one when it finishes.
    /// </summary>
    public List<GameObject> _List = new List<GameObject>();
    /// <summary>
    /// Panel queue whose head is the panel on screen; the NotWait coroutine runs while it is
    /// non-empty.
    /// </summary>
    public List<Info> _NotWait = new List<Info>();
    /// <summary>
    /// Global multiplier on each panel's speed; for example, an Info speed of 1.5 with _Speed 2
    /// plays at 3.
    /// </summary>
    public float _Speed = 1;

    /// <summary>
    /// Animation names that are played looped.
    /// </summary>
    public List<string> _SpineLoop = new List<string>();
    public List<string> _SpineEnd = new List<string>();
    /// <summary>
    /// Fallback bundle and asset used by Create when a character's skeleton data is not found, and
    /// fallback skin used by SetSkin.
    /// </summary>
    public string _DefultSpine = "";
    public string _DefultSkeletonData = "";
    public string _DefultSkin = "";

    /// <summary>
    /// Main Spine queue, consumed from the front by StartPlayAnimation.
    /// </summary>
    public List<SpineInfo2> _SpineAniList = new List<SpineInfo2>();
    /// <summary>
    /// StartPlayAnimationSub reads only the first entry and never removes it; this list empties
    /// only in StopAllCor.
    /// </summary>
    public List<SpineInfo2> _SpineHitList = new List<SpineInfo2>();

    public BattleSpineEvent _BattleSpineEventPlayer;
    public BattleSpineEvent _BattleSpineEventEnemy;

    /// <summary>
    /// Inactive effect skeletons keyed by effect bundle name, filled by PlayEffectEnd and drained
    /// by CheckPlayEffect.
    /// </summary>
    public Dictionary<string, List<GameObject>> _PoolEffect = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// Fetched in Start, so any call before Start runs finds it null.
    /// </summary>
    private LuaFunction luaSpineEnd;

    /// <summary>
    /// Set when a request is dequeued and cleared only by StopAllCor.
    /// </summary>
    public bool _IsPlaying = false;
    private void Awake()
    {
        _Instance = this;
    }
    private void Start()
    {
        luaSpineEnd = AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallBackSpineEnd");
    }
    public void AddLoop(string str)
    {
        if (!_SpineLoop.Contains(str))
        {
            _SpineLoop.Add(str);
        }
    }
    public void InitSpineEvent(bool isPlayer,BattleSpineEvent e1)
    {
        if (isPlayer)
        {
            _BattleSpineEventPlayer = e1;
        }
        else
        {
            _BattleSpineEventEnemy = e1;
        }
    }
    /// <summary>
    /// Last panel object picked or instantiated by CreateEffect.
    /// </summary>
    private GameObject _Obj;
    /// <summary>
    /// 添加spine动画
    /// </summary>
    public void AddSpineAnimation(bool isplayer,string na,string effect, bool hit,string otherFunction)
    {
        SpineInfo2 info = new SpineInfo2();
        info.Set(isplayer, na, effect, hit,otherFunction);
        // SpineInfo2 does not override Equals, so this compares references; a freshly made info is
        // never found, and identical requests are each queued.
        if (!_SpineAniList.Contains(info))
        {
            _SpineAniList.Add(info);
        }
    }

    public void AddSpineAnimationSub(bool isplayer, string na, string effect, bool hit, string otherFunction)
    {
        SpineInfo2 info = new SpineInfo2();
        info.Set(isplayer, na, effect, hit, otherFunction);
        _SpineHitList.Add(info);
    }

    public void StartPlayAnimation()
    {
        SpineInfo2 info = null;
        // Takes the head of the queue. Sorting is set before the animations start: the acting role
        // gets 2, the other role 1 and the effect 4, so the effect draws above both.
        if (_SpineAniList.Count > 0)
        {
            _IsPlaying = true;
            info = _SpineAniList[0];
            _SpineAniList.RemoveAt(0);

            BattleSpineEvent effect = CheckPlayEffect(info._IsPlayer, info._Effect);
            if (info._IsPlayer)
            {
                PlayOrder(_BattleSpineEventPlayer, _BattleSpineEventEnemy, effect, null);
                _BattleSpineEventPlayer.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));
            }
            else
            {
                PlayOrder(_BattleSpineEventEnemy, _BattleSpineEventPlayer, effect, null);
                _BattleSpineEventEnemy.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));

            }
            if (effect != null)
            {
                effect.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));
            }
        }
        else
        {
            // An empty queue reports the end at once, with an empty animation name.
            luaSpineEnd.Call("结束", "");
        }
    }

    public void StartPlayAnimationSub()
    {
        // Plays the first hit entry on its side without dequeuing it and without changing sorting
        // order.
        if(_SpineHitList.Count > 0)
        {
            SpineInfo2 info = _SpineHitList[0];
            BattleSpineEvent effect = CheckPlayEffect(info._IsPlayer, info._Effect);

            if (info._IsPlayer)
            {
                _BattleSpineEventPlayer.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));
            }
            else
            {
                _BattleSpineEventEnemy.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));
            }
            if (effect != null)
            {
                effect.PlayAnimation(info, info._AniName, _SpineLoop.Contains(info._AniName));
            }
        }
    }

    public BattleSpineEvent CheckPlayEffect(bool isPlayer, string effect)
    {
        // An empty effect name means no effect skeleton and no pool lookup.
        if (effect == "")
        {
            return null;
        }
        BattleSpineEvent bs;
        if (isPlayer)
        {
            bs = _BattleSpineEventPlayer;
        }
        else
        {
            bs = _BattleSpineEventEnemy;
        }
        List<GameObject> pool;
        GameObject obj = null;
        bool create = false;
        // Reuses the oldest pooled instance for this name; otherwise it loads a new one from the
        // bundle.
        if (_PoolEffect.ContainsKey(effect))
        {
            pool = _PoolEffect[effect];
            if (pool.Count > 0)
            {
                obj = pool[0];
                _PoolEffect[effect].RemoveAt(0);
            }
            else
            {
                create = true;
            }
        }
        else
        {
            create = true;
        }
        if (create)
        {
            obj = CreateSkillEffect(effect);
        }
        // The effect is placed under the acting role's parent with the same scale and local
        // position so it overlays that role; this requires InitSpineEvent to have set that side.
        obj.transform.SetParent(bs.transform.parent);
        obj.transform.localScale = bs.transform.localScale;
        obj.transform.localPosition = bs.transform.localPosition;

        obj.SetActive(true);
        return obj.GetComponent<BattleSpineEvent>();

    }

    public void SpinePlayEnd(BattleSpineEvent role, string ani)
    {
        // When the next request belongs to the other side, the finished role returns to its
        // _Default animation; on the same side it is left for the next animation to replace. The
        // next request starts only when both roles have a null _Info. For example, with [enemy
        // attack] queued, a finished player goes idle and the attack starts if the enemy is free.
        List<SpineInfo2> anis = _SpineAniList;

        if (anis.Count > 0)
        {
            if (anis[0]._IsPlayer != role._IsPlayer)
            {
                role.PlayAnimation(null, role._Default, _SpineLoop.Contains(role._Default));
            }
            if(_BattleSpineEventPlayer._Info == null && _BattleSpineEventEnemy._Info == null)
            {
                StartPlayAnimation();
            }
        }
        else
        {
            // With the queue empty, the role idles, and Lua hears the finished animation name once
            // both sides are free.
            role.PlayAnimation(null, role._Default, _SpineLoop.Contains(role._Default));
            if (_BattleSpineEventPlayer._Info == null && _BattleSpineEventEnemy._Info == null)
            {
                luaSpineEnd.Call("结束", ani);
            }

        }
    }

    /// <summary>
    /// Hides the effect, resets it to setup pose with no tracks and a "wait" default, then pools it
    /// under _EffectABName, the same key CheckPlayEffect looks up.
    /// </summary>
    public void PlayEffectEnd(BattleSpineEvent be, bool isPlayer)
    {
        be.gameObject.SetActive(false);
        be._Default = "wait";
        be.sk.skeleton.SetToSetupPose();
        be.sk.AnimationState.ClearTracks();
        List<GameObject> pool;
        if (_PoolEffect.ContainsKey(be._EffectABName))
        {
            pool = _PoolEffect[be._EffectABName];
            pool.Add(be.gameObject);
            _PoolEffect[be._EffectABName] = pool;
        }
        else
        {
            pool = new List<GameObject>();
            pool.Add(be.gameObject);
            _PoolEffect.Add(be._EffectABName, pool);
        }
    }

    public bool CheckPlayEnd()
    {
        // Returns false when either role is unset, as after StopAllCor.
        if (_BattleSpineEventPlayer == null || _BattleSpineEventEnemy == null)
        {
            return false;
        }
        return _BattleSpineEventPlayer._Info == null && _BattleSpineEventEnemy._Info == null && _SpineAniList.Count == 0;
    }

    /// <summary>
    /// b1 is the acting role, drawn above the other role b2; effects draw above both, with be1
    /// above be2.
    /// </summary>
    public void PlayOrder(BattleSpineEvent b1, BattleSpineEvent b2, BattleSpineEvent be1, BattleSpineEvent be2)
    {
        b1.SetOrder(2);
        b2.SetOrder(1);
        if (be1 != null)
        {
            be1.SetOrder(4);
        }
        if (be2 != null)
        {
            be2.SetOrder(3);
        }
    }

    [LuaCallCSharp(GenFlag.No)]
    public void StopAllCor()
    {
        // Stops the NotWait coroutine, so a panel queue that is mid-wait is abandoned rather than
        // finished.
        StopAllCoroutines();

        for (int i = 0; i < _List.Count; i++)
        {
            // Every shown panel is hidden and moved to the panel pool without duplicates.
            if (!_Pool.Contains(_List[i]))
            {
                _Pool.Add(_List[i]);
            }
            _List[i].SetActive(false);
            
        }
        // Destroys only the pooled, inactive effect objects; effects still active stay in the
        // scene.
        foreach (var p in _PoolEffect)
        {
            for (int k = 0; k < p.Value.Count; k++)
            {
                Destroy(p.Value[k].gameObject);
            }
        }
        _PoolEffect.Clear();
        _List.Clear();
        _NotWait.Clear();

        _SpineAniList.Clear();
        _SpineHitList.Clear();
        _IsPlaying = false;

        // The roles are detached, so InitSpineEvent must be called again before the next playback.
        if (_BattleSpineEventPlayer)
        {
            _BattleSpineEventPlayer._DefaultEffect = null;
        }
        _BattleSpineEventPlayer = null;
        if (_BattleSpineEventEnemy)
        {
            _BattleSpineEventEnemy._DefaultEffect = null;
        }
        _BattleSpineEventEnemy = null;
    }

    [LuaCallCSharp(GenFlag.No)]
    public void Insert(bool isPlayer, int index, string url, string msg, string url2, float speed,string nextFunction,string bgm)
    {
        Info info = new Info();
        info.Set(isPlayer,index, url, msg, url2, speed,nextFunction,bgm);
        _NotWait.Add(info);
        // The coroutine starts only when the queue goes from empty to one entry; later inserts
        // wait, because the head stays in the list until its delay ends.
        if (_NotWait.Count == 1)
        {
            StartCoroutine(NotWait());
        }
    }

    [LuaCallCSharp(GenFlag.No)]
    public void CreateEffect(Info info)
    {
        if (_Pool.Count > 0)
        {
            _Obj = _Pool[0];
            _Pool.Remove(_Obj);
            _Obj.SetActive(true);
        }
        else
        {
            _Obj = GameObject.Instantiate(ABLoad._Instance.AssetBundleLoad("prefabs", "BattlePanel"));
        }
        _Obj.GetComponent<BattleEffect>().SetInfo(info._IsPlayer, info._Index, info._Url, info._Msg, info._Url2, info._Speed * _Speed);
        if (info._Bgm != "")
        {
            AudioManager._Instance.CreateEffectSound("sound", info._Bgm);
        }
        _List.Add(_Obj);


    }

    [LuaCallCSharp(GenFlag.No)]
    IEnumerator NotWait()
    {
        // Shows the head, then waits the delay stored on the next entry if there is one, or else
        // on the head itself. For example, with [A "0.5", B "1.2"], A shows for 1.2 s and B for
        // 1.2 s. The coroutine then removes the head and restarts itself. A non-numeric delay
        // makes float.Parse throw.
        if (_NotWait.Count > 0)
        {
            CreateEffect(_NotWait[0]);
            if (_NotWait.Count > 1)
            {
                yield return new WaitForSeconds(float.Parse(_NotWait[1]._Nextfunc, System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                yield return new WaitForSeconds(float.Parse(_NotWait[0]._Nextfunc, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (_NotWait.Count > 0)
            {
                _NotWait.Remove(_NotWait[0]);
            }
            StartCoroutine(NotWait());
        }
        else
        {
            // Tells Lua that the panel queue has drained.
            luaSpineEnd.Call("播放结束");
        }
    }

    private Material runtimeMaterial;
    private Texture2D runtimeAtlas;

    [LuaCallCSharp(GenFlag.No)]
    public SkeletonAnimation Create(GameObject go, string strname, string skin)
    {
        SkeletonAnimation ms = go.GetComponent<SkeletonAnimation>();
        if (ms == null)
        {
            ms = go.AddComponent<SkeletonAnimation>();
        }

        ms.skeletonDataAsset = ABLoad._Instance.AssetBundleLoadSkeletonDataAsset(strname + "_spine", strname + "_SkeletonData");
        if (ms.skeletonDataAsset == null)
        {
            ms.skeletonDataAsset = ABLoad._Instance.AssetBundleLoadSkeletonDataAsset(_DefultSpine, _DefultSkeletonData);
        }
        ms.initialSkinName = "default";
        // Rebuilds the skeleton from the new data asset, which SetSkin needs through ms.Skeleton.
        ms.Initialize(true);
        this.SetSkin(go, strname, skin);
        GetBattleSpineEvent(go).InitStart(false);
        return ms;
    }

    public GameObject CreateSkillEffect(string strname)
    {
        // Loads prefab <name> from bundle "<name>_spine", and records the name so PlayEffectEnd
        // pools it under the matching key.
        GameObject obj = GameObject.Instantiate(ABLoad._Instance.AssetBundleLoad(strname + "_spine", strname));
        BattleSpineEvent bs = GetBattleSpineEvent(obj);
        bs.InitStart(true);
        bs._EffectABName = strname;
        return obj;
    }

    public void SetSkin(GameObject go, string strname, string skin)
    {
        SkeletonAnimation ms = go.GetComponent<SkeletonAnimation>();

        // A true result from CheckSpineSkin is treated as a missing skin. The default skin is
        // tried next, and if it is also missing the current skin is kept.
        if (SystemHelp._Instance.CheckSpineSkin(ms, skin))
        {
            SystemHelp._Instance.DebugError("龙骨{0}没有皮肤{1}", strname, skin);
            skin = _DefultSkin;
            if (SystemHelp._Instance.CheckSpineSkin(ms, skin))
            {
                SystemHelp._Instance.DebugError("龙骨{0}没有皮肤{1}", strname, skin);
                return;
            }
        }
        ms.Skeleton.SetSkin(skin);
    }

    public void OptimizeSkin(GameObject go)
    {
        SkeletonAnimation ms = go.GetComponent<SkeletonAnimation>();

        Spine.Skin skeletonSkin = ms.Skeleton.Skin;

        // The runtime material and atlas are shared across calls, so each call destroys the pair
        // made by the previous call, whichever object used it.
        if (runtimeMaterial) UnityEngine.Object.Destroy(runtimeMaterial);
        if (runtimeAtlas) UnityEngine.Object.Destroy(runtimeAtlas);

        // Repacks every attachment of the current skin into one atlas texture and material based
        // on the first atlas asset.
        Spine.Skin repackedSkin = skeletonSkin.GetRepackedSkin("Repacked skin", ms.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial, out runtimeMaterial, out runtimeAtlas);

        skeletonSkin.Clear(); // Old skin is destroyed.
        ms.Skeleton.Skin = repackedSkin;
        // Resets the slots and reapplies the animation state so attachments come from the repacked
        // skin.
        ms.Skeleton.SetSlotsToSetupPose();
        ms.AnimationState.Apply(ms.Skeleton);
    }

    [LuaCallCSharp(GenFlag.No)]
    public BattleSpineEvent GetBattleSpineEvent(GameObject go)
    {
        if (go == null)
        {
            return null;
        }
        return go.GetComponent<BattleSpineEvent>();
    }

}
