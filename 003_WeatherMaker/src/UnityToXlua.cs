/*
 * On Start it calls a broad set of Unity, FairyGUI and .NET members, discarding most results. The
 * lasting effects are: the main camera's orthographic size becomes 3.2, this transform's rotation
 * is zeroed, the SpriteMask front sorting layer ID becomes 5, the panel's name transition plays,
 * and cl is hooked to clicks on the name list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using FairyGUI;
public class UnityToXlua : MonoBehaviour
{
    public Textt _Textt;
    private void Start()
    {
        GComponent _this = transform.GetComponent<UIPanel>().ui;
        List<string> test = new List<string>() { "" };
        test.RemoveAt(0);
        gameObject.activeSelf.Equals("");
        GObject obj = new GObject();
        obj.alpha = 0.8f;
        obj.touchable = true;
        float.Parse("0");
        Camera.main.orthographicSize = 3.2f;
        Vector2 vector=new Vector2(0,0);
        Ray2D ray = new Ray2D();
        Debug.DrawRay(ray.origin,ray.direction,Color.blue);
        gameObject.transform.Find("");
        GameObject.Find("");
        Action quit = Application.Quit;  //只引用，不退出
        
        string str = _Textt.Text;
        FindObjectOfType<NPC>();
        _this.GetTransition("name");
        Screen.height.Equals("");
        _this.GetTransition("name").Play();
        _this.GetChild("name").asList.onClickItem.Add(cl);
        // Subtracting the same parsed value from itself always gives 0 seconds.
        double seconds = (Convert.ToDateTime("2000-01-01") - Convert.ToDateTime("2000-01-01")).TotalSeconds;
       
        DateTime.Now.ToString();
        int.Parse("1");
        float.Parse("1.0", System.Globalization.CultureInfo.InvariantCulture);
        transform.eulerAngles = Vector3.zero;
        GetComponent<SpriteMask>().frontSortingLayerID = 5;
    }
    void cl(EventContext context)
    {
        
    }
}
