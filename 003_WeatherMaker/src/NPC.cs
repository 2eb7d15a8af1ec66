/*
 * Holds the data and FairyGUI panel for an NPC marker. Info records describe each button;
 * AddDefultInfo appends them to _NPCS, and AddHaveBtn copies references from _NPCS into _HaveBtn,
 * so both lists share the same objects and removal by reference works in either. AwakeUI must run
 * before the UI setters, which log an error and return while their cached elements are null.
 */
using UnityEngine;
using UnityEngine.UI;
using FairyGUI;
using System.Collections.Generic;
using XLua.LuaDLL;

// 定义单个 NPC 详细信息的可序列化类
[System.Serializable]
public class Info
{
    // 章节ID
    public int _ChapterId;
    // 按钮ID
    public int _BtnId = -1;
    // NPCID
    public int _NpcId = -1;
    // NPC 名字
    public string _NpcName = "NPC";
    // NPC 图标
    public string _NpcIcon = "";
    // 按钮类型
    public string _BtnType = "";
    // 按钮文本
    public string _BtnTxt = "交谈";
    // 章节描述
    public string _Chapter = "";

    // 下一个地图ID
    public int _NextMapId = -1;

    // 下一个地图块
    public int _NextMapBlock = -1;

    public string[] _OtherPara = new string[] { };

}

public class NPC : MonoBehaviour
{

    // NPC UI 面板
    public UIPanel _UIPanel;
    /// <summary>
    /// Also serves as the marker that AwakeUI has already run.
    /// </summary>
    private GComponent _UI;
    // NPC 列表
    public List<Info> _NPCS = new List<Info>();
    // 带按钮的 NPC 列表
    public List<Info> _HaveBtn = new List<Info>();
    // NPC 默认图标
    public string _DefultIcon = "";

    private GLoader _Icon;
    private Controller _MainSubCon;
    private GLabel _NameLabel;
    private Controller _ConUser;
    public Info _NoBtnInfo;
    public int _Block;
    #region
    /// <summary>
    /// Looks up the children and controllers once; later calls return immediately because _UI is
    /// already set.
    /// </summary>
    public void AwakeUI()
    {
        if (_UI != null)
        {
            return;
        }
        _UI = _UIPanel.ui;
        _Icon = _UI.GetChild("icon").asLoader;
        _MainSubCon = _UI.GetController("MainSub");
        _NameLabel = _UI.GetChild("n4").asLabel;
        _ConUser = _UI.GetController("user");     
    }
    #endregion 

    public void SetBlock(int i)
    {
        _Block = i;
        // The block number doubles as the panel's sorting order.
        _UIPanel.SetSortingOrder(i, true);
    }


    /// <summary>
    /// 添加 NPC 默认信息
    /// </summary>
    /// <param name="btnid">按钮ID</param>
    /// <param name="btntype">按钮类型</param>
    /// <param name="id">NPCID</param>
    /// <param name="na">NPC 名字</param>
    /// <param name="btntxt">按钮文本</param>
    /// <param name="chapter">章节描述</param>
    /// <param name="chapterid">章节ID</param>
    public void AddDefultInfo(int btnid, string btntype, int id, string na, string npcicon, string btntxt, string chapter, int chapterid, int mapid, int mapblock)
    {
        // Entries are not deduplicated; adding the same btnid twice gives two entries, and
        // GetNpcInfo returns the earlier one.
        Info info = new Info();
        info._BtnId = btnid;
        info._NpcId = id;
        info._NpcName = na;
        info._NpcIcon = npcicon;
        info._BtnType = btntype;
        info._BtnTxt = btntxt;
        info._Chapter = chapter;
        info._ChapterId = chapterid;

        info._NextMapId = mapid;
        info._NextMapBlock = mapblock;

        _NPCS.Add(info);
    }

    /// <summary>
    /// 移除 NPC 默认信息
    /// </summary>
    /// <param name="info">要移除的 NPC 信息</param>
    public void RemoveDefultInfo(Info info)
    {
        _NPCS.Remove(info);
    }

    /// <summary>
    /// 添加带按钮的 NPC 信息
    /// </summary>
    /// <param name="i">NPC 列表索引</param>
    public void AddHaveBtn(int i)
    {

        // i must be a valid index into _NPCS; the null check only skips null slots.
        if (_NPCS[i] != null)
        {
            _HaveBtn.Add(_NPCS[i]);
        }

    }

    /// <summary>
    /// 移除带按钮的 NPC 信息
    /// </summary>
    /// <param name="info">要移除的 NPC 信息</param>
    public void RemoveHaveBtn(Info info)
    {
        // The object cast forces a reference comparison, so _NoBtnInfo is cleared only when it is
        // this exact instance.
        if((object)info==_NoBtnInfo)
        {
            _NoBtnInfo = null;
        }
        // List.Remove drops only the first occurrence, so an entry added twice by AddHaveBtn stays
        // once.
        _HaveBtn.Remove(info);
    }

    /// <summary>
    /// 清空 NPC 列表
    /// </summary>
    public void ClearNPCS()
    {
        _NPCS.Clear();
        // _HaveBtn and _NoBtnInfo point at entries of _NPCS, so they are cleared along with it.
        ClearHaveBtn();
    }

    public void ClearHaveBtn()
    {
        _NoBtnInfo = null;
        _HaveBtn.Clear();
    }

    /// <summary>
    /// 检查是否拥有按钮
    /// </summary>
    /// <returns>是否有按钮</returns>
    public bool HaveButton()
    {
        return _HaveBtn.Count > 0;
    }

    public void SetUserName(int index , string na)
    {
        if(_ConUser==null)
        {
            SystemHelp._Instance.DebugError("npcui报空");
            return;
        }
        // Page 0 leaves the name label untouched; other pages also write the given name.
        if(index==0)
        {
            _ConUser.selectedIndex = 0;
            return;
        }
        _ConUser.selectedIndex = index;
        _NameLabel.title = na;
    }

    public void SetDefultIcon(string icon)
    {

        // A null icon falls back to the first button's icon; with no buttons the previous
        // _DefultIcon stays. An empty string is not null and is used as given.
        if (icon != null)
        {
            _DefultIcon = icon;
        }
        else if (_HaveBtn.Count > 0)
        {
            _DefultIcon = _HaveBtn[0]._NpcIcon;
        }

        if(_Icon==null)
        {
            SystemHelp._Instance.DebugError("npcui报空");
            return;
        }
        _Icon.abName = _DefultIcon;
        _Icon.url = _DefultIcon;
    }
    public void SetMainSub(int i)
    {
        if(_MainSubCon==null)
        {
            SystemHelp._Instance.DebugError("npcui报空");
            return;
        }
        // Out-of-range pages reset to 0: with pageCount 3, both -1 and 5 select page 0, while 2 is
        // kept.
        if (i < 0 || i > _MainSubCon.pageCount-1)
        {
            i = 0;
        }
        _MainSubCon.selectedIndex = i;
    }

    public int GetMainSub()
    {
        return _MainSubCon.selectedIndex;
    }

    public bool HasInHaveButton(int id)
    {
        for (int i = 0; i < _HaveBtn.Count; i++)
        {
            if (_HaveBtn[i]._BtnId == id)
            {
                return true;
            }
        }
        return false;
    }

    public Info GetNpcInfo(int id)
    {
        for(int i = 0; i < _NPCS.Count; i++)
        {
            // Searches by button id, not NPC id, returning the first match or null.
            if(_NPCS[i]._BtnId == id)
            {
                return _NPCS[i];
            }
        }
        return null;
    }
}
