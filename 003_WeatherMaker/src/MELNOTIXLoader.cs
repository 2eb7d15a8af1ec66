/*
 * A FairyGUI loader that takes external images from asset bundle files under the persistent data
 * folder. It treats url as the bundle path and abName as the texture asset inside it. Each opened
 * bundle is cached in ABLoad's dictionary under its url, so later loaders reuse it instead of
 * opening the file again.
 */
using System;
using UnityEngine;
using FairyGUI;

public class MELNOTIXLoader : GLoader
{
    protected override void LoadExternal()
    {
        AssetBundleLoad();
    }

    public void AssetBundleLoad()
    {
        try
        {
            AssetBundle ab;
            string url = Application.persistentDataPath + "/" + this.url;
            if (ABLoad._Instance.IsGLoadContains(this.url))
            {
                // The cache key is the relative url, not the full path built above.
                ab = ABLoad._Instance._GLoadDict[this.url];
                SystemHelp._Instance.DebugABLoad("第二次加载AB包：" + abName);
            }
            else
            {
                ab = AssetBundle.LoadFromFile(url);
                ABLoad._Instance._GLoadDict.Add(this.url, ab);
                SystemHelp._Instance.DebugABLoad("第一次加载AB包：" + abName);
            }
            // Both the cached path and the fresh path reach this line, so an empty or missing
            // asset is reported as a failed load.
            var tex = ab.LoadAsset<Texture2D>(abName);
            if (tex == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + this.url + "/" + abName + "都是空的");
            }
            if (tex!=null)
            {
                this.onExternalLoadSuccess(new NTexture(tex));
            }
            else
            {
                this.onExternalLoadFailed();
            }
        }
        catch (Exception ex)
        {
            // Any exception, including a bundle file that cannot be opened, is logged and turned
            // into a failed load instead of being thrown.
            SystemHelp._Instance.DebugError("AB包{0}/{1}加载出错：{2}", this.url, abName, ex.Message);
            this.onExternalLoadFailed();
        }
    }


    /// <summary>
    /// Left empty, so releasing the loader keeps both the texture and the cached bundle.
    /// </summary>
    protected override void FreeExternal(NTexture texture)
    {
    }
}
