/*
 * Drives a FairyGUI message panel made of a list of entries and a quit confirmation box.
 * Controller c1 picks the view: SetListItem switches it to 1, and Sure and Cancel both return it
 * to 0. SetTip builds up the text in the quit box, whose button exits through Root.QuitGame.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;

public class ExceptionPanel : MonoBehaviour
{
    //Fui组件
    public GComponent _This;

    //文本列表
    public GList _List;

    //确定
    public GButton _SureBtn;

    //取消
    public GButton _CancelBtn;

    //二级面板退出
    public GButton _SurePanelSure;

     //二级面板文本
    public GTextField _SurePanelTxt;
    

    //根据不同情况修改为不同的状态
    public Controller _ConEx;
    private void Awake()
    {
        _This = GetComponent<UIPanel>().ui;
        _SureBtn = _This.GetChild("Sure").asButton;
        _CancelBtn = _This.GetChild("Cancel").asButton;
        _List = _This.GetChild("List").asList;

        _SurePanelSure = _This.GetChild("SurePanel").asLabel.GetChild("Sure").asButton;
        _SurePanelTxt = _This.GetChild("SurePanel").asLabel.GetChild("title").asTextField;
        _ConEx = _This.GetController("c1");
        _SureBtn.onClick.Add(OnClickSure);
        _CancelBtn.onClick.Add(OnClickCancel);
        _SurePanelSure.onClick.Add(OnClickSurePanelSure);
        _ConEx.selectedIndex = 0;
        _SurePanelSure.title = "退出游戏";
    }

    void OnClickSure()
    {
        _ConEx.selectedIndex = 0;
    }

    void OnClickSurePanelSure()
    {
        Root.QuitGame();
    }

    void OnClickCancel()
    {
        _ConEx.selectedIndex = 0;
    }

    //设置提示
    public void SetTip(string msg)
    {
        //检验是否已经输出了当前消息，避免消息衍生
        if (_SurePanelTxt.text.Contains(msg))
        {
            return;
        }
        // Only text not yet present is appended, so repeated calls do not grow the box. A message
        // found anywhere in the current text is dropped, e.g. "B" when the text is already "AB".
        _SurePanelTxt.text += msg;
    }
    //添加列表项
    public void SetListItem(string msg)
    {
        // The item is taken from the list's pool, and adding one flips the panel to view 1.
        _List.AddItemFromPool().asLabel.title = msg;
        _ConEx.selectedIndex = 1;
    }
}
