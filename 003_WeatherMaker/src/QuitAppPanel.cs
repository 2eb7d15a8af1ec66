/*
 * Quit confirmation panel: Sure exits through Root.QuitGame, and Cancel deactivates the panel's
 * GameObject, leaving it intact so it can be reactivated.
 */
using FairyGUI;
using UnityEngine;

public class QuitAppPanel : MonoBehaviour
{
    //Fui组件
    public GComponent _This;

    //二级面板
    public GLabel _SurePanel;
    
    //退出
    public GButton _SureBtn;

    //取消
    public GButton _CancelBtn;

   
    private void Awake()
    {
        _This = GetComponent<UIPanel>().ui;
        _SurePanel = _This.GetChild("SurePanel").asLabel;

        _SureBtn = _SurePanel.GetChild("Sure").asButton;
        _CancelBtn = _SurePanel.GetChild("Cancel").asButton;

        _SureBtn.onClick.Add(OnClickSure);
        _CancelBtn.onClick.Add(OnClickCancel);
    }

    void OnClickSure()
    {
        Root.QuitGame();
    }

    void OnClickCancel()
    {
        // Hiding rather than destroying keeps this instance reusable by whatever activates it
        // next.
        this.gameObject.SetActive(false);
    }
}
