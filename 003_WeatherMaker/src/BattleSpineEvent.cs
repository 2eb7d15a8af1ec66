using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using XLua;

/// <summary>
/// 处理 spine 动画的播放和事件触发
/// 用于控制游戏中角色或特效的动画
/// </summary>
public class BattleSpineEvent : MonoBehaviour
{
    // 默认动画状态
    public string _Default = "wait";
    // 特效动画的资源名称
    public string _EffectABName = "";
    // Spine 骨骼动画组件
    public SkeletonAnimation sk;
    // Lua 脚本关联的委托
    private LuaFunction luaSpineEvent;
    // 渲染组件
    private MeshRenderer _Mesh;
    // 是否为玩家角色
    public bool _IsPlayer;
    // 是否为特效
    public bool _IsEffect;
    // 默认特效
    public BattleSpineEvent _DefaultEffect;
    // 动画事件信息
    public SpineInfo2 _Info;

    [SpineSkin("", "", true, false, false)]
    public string templateSkinName;

    Skin equipsSkin;
    Skin collectedSkin;

    public Material runtimeMaterial;
    public Texture2D runtimeAtlas;
    /// <summary>
    /// 游戏对象禁用时的处理
    /// </summary>
    private void OnDisable()
    {
        // Reset on disable so a pooled object that is enabled again starts with "wait" as its
        // default, not the last default it was given.
        _Default = "wait";
    }

    /// <summary>
    /// 初始化动画组件
    /// </summary>
    /// <param name="isEffect">是否为特效</param>
    public void InitStart(bool isEffect)
    {
        // 获取骨骼动画组件
        sk = GetComponent<SkeletonAnimation>();

        // 监听动画完成事件和动画事件
        if (sk.state != null)
        {
            // Handlers are added on every call, so calling InitStart twice on one object makes
            // every completion and event reach the handlers twice.
            sk.state.Complete += SkComplete;
            sk.state.Event += SkEvent;
        }

        // 获取渲染组件
         _Mesh = GetComponent<MeshRenderer>();

        // 绑定 Lua 事件回调函数
        luaSpineEvent = AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallBackSpineEvent");

        // 设置是否为特效
        _IsEffect = isEffect;

        // 设置默认动画
        _Default = "wait";
    }

    /// <summary>
    /// Builds a new "Equips" skin on each call. If the named skin is not found, the skeleton gets
    /// this empty skin.
    /// </summary>
    public void InitSkin(string skin)
    {
        equipsSkin = new Skin("Equips");
        Skin skin2 = sk.Skeleton.Data.FindSkin(skin);
        if (skin2 != null)
        {
            equipsSkin.AddAttachments(skin2);
        }
        // The skin must be assigned before the refresh so that slots pick up attachments from the
        // new skin.
        sk.Skeleton.Skin = equipsSkin;
        RefreshSkeletonAttachments();
    }
    /// <summary>
    /// 动画播放完成的回调
    /// </summary>
    /// <param name="trackEntry">动画轨道条目</param>
    private void SkComplete(TrackEntry trackEntry)
    {
        // 移除已完成的事件信息
        if (_Info != null && _Info._RmHit && BattleEffectManager._Instance._SpineHitList.Count > 0)
        {
            // Drops the oldest hit entry. This only stays in step if entries are added in the same
            // order their animations finish.
            BattleEffectManager._Instance._SpineHitList.RemoveAt(0);
        }

        // 将信息对象置空
        _Info = null;

        // 输出动画名称进行调试
        if (trackEntry.Animation != null)
        {
            DebugManager._Instance.DebugSpineEnd("结束： 动画名字：{0} ； 是否玩家：{1}", trackEntry.Animation.Name, _IsPlayer);
        }

        // 如果是默认动画则直接返回
        if (trackEntry.Animation.Name == _Default)
        {
            // Finishing the default animation never notifies the manager. This also covers each
            // pass of a looping default animation, since Complete fires at the end of every loop.
            return;
        }

        // 处理特效播放结束的情况
        if (_IsEffect)
        {
            BattleEffectManager._Instance.PlayEffectEnd(this, _IsPlayer);
            return;
        }

        // 通知管理器当前精灵播放结束
        if (trackEntry.Animation != null)
        {
            BattleEffectManager._Instance.SpinePlayEnd(this, trackEntry.Animation.Name);
        }
        else
        {
            BattleEffectManager._Instance.SpinePlayEnd(this, "");
        }
    }

    /// <summary>
    /// 动画事件触发的回调
    /// </summary>
    /// <param name="trackEntry">动画轨道条目</param>
    /// <param name="e">事件数据</param>
    private void SkEvent(TrackEntry trackEntry, Spine.Event e)
    {
        // 输出调试信息
        if (trackEntry.Animation != null)
        {
            DebugManager._Instance.DebugSpineEvent("动画名字：{0} ；事件名：{1}；是否玩家：{2}；info={3}", trackEntry.Animation.Name, e.Data.Name, _IsPlayer, (_Info == null).ToString());
        }

        // 调用 Lua 方式执行事件
        if (_Info != null)
        {
            if (trackEntry.Animation != null)
            {
                // Lua receives the current info, or nil when none is set, plus the animation and
                // event names. Events on an entry with no animation are not passed on.
                luaSpineEvent.Call(_Info, trackEntry.Animation.Name, e.Data.Name);
            }
        }
        else
        {
            if (trackEntry.Animation != null)
            {
                luaSpineEvent.Call(null, trackEntry.Animation.Name, e.Data.Name);
            }
        }
    }    /// <summary>
    /// 播放指定的动画
    /// </summary>
    /// <param name="info">动画信息</param>
    /// <param name="ani">动画名称</param>
    /// <param name="loop">是否循环</param>
    public void PlayAnimation(SpineInfo2 info, string ani, bool loop)
    {
        // Set before the checks below. PlayAnimationError clears it again on every failure path.
        _Info = info;

        if (sk.skeleton == null || sk.AnimationState == null)
        {
            SystemHelp._Instance.DebugError("spine没东西被返回了");
            PlayAnimationError(ani);
            return;
        }

        // 处理特效的情况
        if (_IsEffect)
        {
            sk.skeleton.SetToSetupPose();
        }

        sk.skeleton.SetToSetupPose();
        // Clearing the tracks stops the new animation from mixing with entries still queued on any
        // track.
        sk.AnimationState.ClearTracks();

        // 验证动画是否有效
        if (IsNullAnimation(ani))
        {
            SystemHelp._Instance.DebugError("龙骨动画名字不存在" + ani);
            // A missing animation is reported as an ordinary end, so the manager receives the same
            // end notification it would get after a normal completion.
            PlayAnimationError(ani);
            return;
        }

        // 设置并播放动画
        sk.AnimationState.SetAnimation(0, ani, loop);

        // 设置播放速度
        sk.timeScale = BattleEffectManager._Instance._Speed;

        // 输出调试信息
        DebugManager._Instance.DebugSpine("正在播放" + sk.AnimationName);
    }
    /// <summary>
    /// 播放动画失败时的处理
    /// </summary>
    /// <param name="ani">动画名称</param>
    public void PlayAnimationError(string ani)
    {
        _Info = null;

        if (_IsEffect)
        {
            BattleEffectManager._Instance.PlayEffectEnd(this, _IsPlayer);
        }
        else
        {
            BattleEffectManager._Instance.SpinePlayEnd(this, ani);
        }
    }
    /// <summary>
    /// 检查指定名称的动画是否存在
    /// </summary>
    /// <param name="ani">动画名称</param>
    /// <returns>空返回 true，存在返回 false</returns>
    public bool IsNullAnimation(string ani)
    {
        // 检查是否为空动画
        if (sk.AnimationState.Data.SkeletonData.FindAnimation(ani) == null)
        {
            // Exact, case-sensitive name lookup in the skeleton data.
            return true;
        }
        return false;
    }
    /// <summary>
    /// 初始化动画组件
    /// </summary>
    /// <param name="isplayer">是否为玩家角色</param>
    /// <param name="str">动画名称</param>
    public void InitAnimation(bool isplayer, string str)
    {
        // 设置基础属性
        _IsPlayer = isplayer;
        // 设置默认动画状态
        _Default = str;

        // 播放默认动画
        PlayAnimation(
            null,
            _Default,
            BattleEffectManager._Instance._SpineLoop.Contains(_Default)
        );
    }
    /// <summary>
    /// 更改默认动画和特效
    /// </summary>
    /// <param name="str">默认动画名称</param>
    /// <param name="effect">特效名称</param>
    public void ChangeDefault(string str, string effect)
    {
        // The new default is always stored. It is only replayed here when the manager's animation
        // list is empty and no info-carrying animation is running.
        _Default = str;
        // 检查当前动画是否结束
        if (BattleEffectManager._Instance._SpineAniList.Count <= 0 && _Info == null)
        {
            PlayAnimation(null, _Default, BattleEffectManager._Instance._SpineLoop.Contains(_Default));
            if (!_IsEffect)
            {
                // 关闭默认特效
                if (_DefaultEffect != null)
                {
                    // The previous default effect is ended before a new one is looked up, so two
                    // default effects never stay attached at once.
                    BattleEffectManager._Instance.PlayEffectEnd(_DefaultEffect, _IsPlayer);
                }
                BattleSpineEvent bse = BattleEffectManager._Instance.CheckPlayEffect(_IsPlayer, effect);
                if (bse != null)
                {
                    _DefaultEffect = bse;
                    // The effect gets the same default name, so its own completions of that
                    // animation return early in SkComplete.
                    bse._Default = str;
                    bse.PlayAnimation(null, _Default, BattleEffectManager._Instance._SpineLoop.Contains(_Default));
                }
                // Assigned even when the lookup returns null, so a missing effect also clears the
                // old reference.
                _DefaultEffect = bse;
            }
        }
    }

    /// <summary>
    /// 设置组件的排序级别
    /// </summary>
    /// <param name="val">排序级别值</param>
    public void SetOrder(int val)
    {
        // _Mesh is only set in InitStart, so this must be called after InitStart.
        _Mesh.sortingOrder = val;
    }

    /// <summary>
    /// Merges the default skin and the current skin into one skin that uses a single repacked
    /// texture. collectedSkin is reused between calls.
    /// </summary>
    public void OptimizeSkin()
    {
        // This is a new Skin object that will be populated with items
        // from your collection of skins.
        collectedSkin = collectedSkin ?? new Skin("Collected skin");
        collectedSkin.Clear();

        // Each Attachment is unique to its slot index & name, so attachments from
        // different skins that are intended for the same "spot" will not conflict with each other.
        collectedSkin.AddAttachments(sk.Skeleton.Data.DefaultSkin);
        collectedSkin.AddAttachments(sk.Skeleton.Skin);

        // Clear out the old repacked runtime texture.
        // Without the following precautions, AssetUtility.GetRepackedSkin() below
        // will consume progressively increasing amounts of memory per repack with the
        // same skin combination.
        if (runtimeMaterial) UnityEngine.Object.Destroy(runtimeMaterial);
        if (runtimeAtlas) UnityEngine.Object.Destroy(runtimeAtlas);
        // Get repacked skin. This creates a repacked copy of all the underlying region
        // attachments, and returns a cloned skin with mesh/region attachments replaced with
        // references to the repacked version.
        Skin repackedSkin = collectedSkin.GetRepackedSkin("Repacked skin", sk.SkeletonDataAsset.atlasAssets[0].PrimaryMaterial, out runtimeMaterial, out runtimeAtlas);

        // IMPORTANT: The collected skin references attachments attached to the skeleton's data
        // (current default skin) and current skin. You should remove unused attachments so that
        // those attachments don't get ADDED to the skeleton's data's default skin.
        // Otherwise, they would be included in repacking in the next iteration.
        collectedSkin.Clear();

        // At this point, all atlas regions instance of those skins has been copied to
        // the repackedAtlas. We can replace the skeleton's skin with the repackedSkin.
        sk.Skeleton.Skin = repackedSkin;

        RefreshSkeletonAttachments();
    }

    /// <summary>
    /// Resets slots to the setup pose, then applies the current animation again, so attachments
    /// keyed by that animation are restored after a skin swap.
    /// </summary>
    private void RefreshSkeletonAttachments()
    {
        sk.Skeleton.SetSlotsToSetupPose();
        sk.AnimationState.Apply(sk.Skeleton);
    }
}
