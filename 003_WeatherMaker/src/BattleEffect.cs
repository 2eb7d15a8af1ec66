/*
 * Drives one pooled battle-display panel. Awake caches the panel's FairyGUI controllers and effect
 * loader. SetInfo picks the side and page, sets the icon and text, then starts either a movie clip
 * or a named transition. When playback finishes, ClipPlayEnd moves the object from
 * BattleEffectManager's active list back into its pool and hides it.
 */
using XLua;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;

///战斗演出的界面
[Hotfix]
public class BattleEffect : MonoBehaviour
{
    public GComponent _UI;
    public GObject _Gob;
    public GLoader _EffectIcon;
    public Controller _IsPlayer;
    public Controller _Page;
    public GLoader _Loader2;
    public Transition _Tran;
    public int _PageIndex = 0;
    [LuaCallCSharp(GenFlag.No)]
    private void Awake()
    {
        _UI = transform.GetComponent<UIPanel>().ui;
        _Gob = _UI.GetChild("Main");
        _IsPlayer = _Gob.asCom.GetController("IsPlayer");
        _Page = _Gob.asCom.GetController("Page");
        _EffectIcon = _Gob.asCom.GetChild("Effect").asLoader;
    }
    [LuaCallCSharp(GenFlag.No)]
    public void SetInfo(bool isPlayer, int index, string url, string msg, string url2, float speed)
    {
        // Index 0 is the player layout and 1 the enemy layout.
        _IsPlayer.selectedIndex = isPlayer ? 0 : 1;
        _Page.selectedIndex = index;
        _PageIndex = index;
        _EffectIcon.url = url;
        _EffectIcon.component.GetChild("title").text = msg;
        // Page indexes listed in the manager's _MovieClip play url2 as a frame animation; for any
        // other index, url2 is the name of a transition on the effect component.
        if (BattleEffectManager._Instance._MovieClip.Contains(index))
        {
            _Loader2 = _EffectIcon.component.GetChild("icon").asLoader;
            _Loader2.url = url2;
            // Plays from frame 0 to the last frame once, so onPlayEnd fires a single time per
            // playback.
            _Loader2.movieClip.SetPlaySettings(0, -1, 1, -1);
            _Loader2.movieClip.timeScale = speed;
            _Loader2.movieClip.onPlayEnd.Add(ClipPlayEnd);
        }
        else
        {
            _Tran = _EffectIcon.component.GetTransition(url2);
            _Tran.timeScale = speed;
            _Tran.Play(ClipPlayEnd);
        }
    }
    [LuaCallCSharp(GenFlag.No)]
    private void ClipPlayEnd()
    {
        BattleEffectManager._Instance._List.Remove(gameObject);
        // The check stops a panel that StopAllCor already pooled from being added twice.
        if (!BattleEffectManager._Instance._Pool.Contains(gameObject))
        {
            BattleEffectManager._Instance._Pool.Add(gameObject);
        }
        gameObject.SetActive(false);
        // Clearing the url unloads the icon content before the object is reused.
        _EffectIcon.url = "";
    }
}
