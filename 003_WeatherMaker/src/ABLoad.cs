/*
 * Opens Unity AssetBundles from the persistent data path and caches them by bundle name, so each
 * file is opened only once while it stays cached. Most loads go through GetAssetBundle, which
 * reads the manifest bundle, opens each dependency not yet cached and then the requested bundle,
 * and stores all of them in _UIABDict. The typed AssetBundleLoad methods call it and pull one
 * named asset out. Scene loading and the sprite coroutine open bundles asynchronously into the
 * same dictionary. IsContains and IsGLoadContains treat an entry whose bundle compares equal to
 * null as absent and drop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XLua;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Spine.Unity;

/// <summary>
/// XLua attributes: [Hotfix] lets this class's methods be patched from Lua, and [LuaCallCSharp]
/// members get generated wrappers that Lua scripts can call.
/// </summary>
[Hotfix]
public class ABLoad : MonoBehaviour {

    public static ABLoad _Instance;
    /// <summary>
    /// Always ends in a slash, so bundle names are appended directly: a persistent path of
    /// /data/app gives /data/app/scenes for the bundle scenes.
    /// </summary>
    private string LOCAL_RES_PATH;

    /// <summary>
    /// Cache for everything GetAssetBundle, the scene loader and the sprite coroutine open, keyed
    /// by the bundle's file name; the manifest bundle sits here under the key AssetBundles.
    /// </summary>
    public Dictionary<string, AssetBundle> _UIABDict = new Dictionary<string, AssetBundle>();
    
    /// <summary>
    /// Separate cache; its entries are removed only by GLoadUnLoad, GLoadAllUnLoad and
    /// IsGLoadContains, never by ABUnloat.
    /// </summary>
    public Dictionary<string, AssetBundle> _GLoadDict = new Dictionary<string, AssetBundle>();

    
    private void Awake()
    {
        _Instance = this;
        LOCAL_RES_PATH = Application.persistentDataPath + "/";
    }

    public string GetPath(string abName)
    {
        return LOCAL_RES_PATH + abName;
    }

    void Start()
    {
        
    }

    [LuaCallCSharp]
    public void LoadScence(string abName ,string scene)
    {
        SystemHelp._Instance.DebugABLoad("场景加载"+ abName+"_"+ scene);
        // Frees assets no longer referenced before the next scene's bundle is opened; the call is
        // asynchronous and the coroutine does not wait for it.
        Resources.UnloadUnusedAssets();
        StartCoroutine(LoadScenceAsync(abName,scene));

    }

    [LuaCallCSharp]
    public IEnumerator LoadScenceAsync(string abName, string scene)
    {
        string path = LOCAL_RES_PATH + abName;
        // An empty bundle name skips bundle loading and goes straight to loading the scene by
        // name.
        if (abName != "")
        {
            if (!IsContains(abName))
            {
                var bundleLoadRequest = AssetBundle.LoadFromFileAsync(path);
                yield return bundleLoadRequest;
                var myLoadedAssetBundle = bundleLoadRequest.assetBundle;
                // If the file could not be opened, the coroutine ends here and the scene is never
                // loaded; nothing is logged.
                if (myLoadedAssetBundle == null)
                {
                    yield break;
                }
                // Cached so a later scene load or GetAssetBundle call for the same name reuses it;
                // this path does not open the bundle's dependencies.
                _UIABDict.Add(abName, myLoadedAssetBundle);
            }
        }
        SceneManager.LoadScene(scene);
    }

    #region  UI类型

    public void ABUnloat(string abName)
    {
        SystemHelp._Instance.DebugABLoad("释放资源：" + abName);
        // IsContains also drops an entry whose bundle was already destroyed, so a stale name is
        // just removed and nothing is unloaded.
        if (IsContains(abName))
        {
            var myLoadedAssetBundle = _UIABDict[abName];
            if (myLoadedAssetBundle != null)
            {
                _UIABDict.Remove(abName);
                // Unload(true) also destroys every asset already loaded from this bundle, so
                // sprites, clips or prefabs taken from it stop being usable.
                myLoadedAssetBundle.Unload(true);
                SystemHelp._Instance.DebugABLoad("释放成功");
            }
        }
    }

    #endregion 

    #region  逻辑类型
    [LuaCallCSharp]
    public void GLoadUnLoad(string apName)
    {
        SystemHelp._Instance.DebugABLoad("释放资源：" + apName);
        if (IsGLoadContains(apName))
        {
            var myLoadedAssetBundle = _GLoadDict[apName];
            if (myLoadedAssetBundle != null)
            {
                _GLoadDict.Remove(apName);
                myLoadedAssetBundle.Unload(true);
            }
        }
    }

    [LuaCallCSharp]
    public void GLoadAllUnLoad()
    {
        var abnamekey = "";
        // Each bundle is unloaded together with its loaded assets, and null entries are skipped.
        // The whole dictionary is cleared once, after the loop, rather than key by key.
        for (int i = 0; i < _GLoadDict.Keys.ToList().Count; i++)
        {
            abnamekey = _GLoadDict.Keys.ToList()[i];
            var myLoadedAssetBundle = _GLoadDict[abnamekey];
            if (myLoadedAssetBundle != null)
            {
                myLoadedAssetBundle.Unload(true);
            }
        }
        _GLoadDict.Clear();
    }

    #endregion 


    public void UnloadRes()
    {
        Resources.UnloadUnusedAssets();
    }

    public void UnLoadAllAssetBundles()
    {
        // Unloads every open bundle, including those stored in _GLoadDict; only _UIABDict is
        // cleared, and the destroyed _GLoadDict entries are dropped the next time IsGLoadContains
        // meets them.
        AssetBundle.UnloadAllAssetBundles(true);
        _UIABDict.Clear();
    }


    [LuaCallCSharp]
    public AssetBundle GetAssetBundle(string abName)
    {
        try
        {
            string path = LOCAL_RES_PATH + abName;

            AssetBundle assetBundles;

            // The manifest bundle is opened once and reused; if opening it fails it is not cached,
            // so the next call tries the file again.
            if (!IsContains("AssetBundles"))
            {
                assetBundles = AssetBundle.LoadFromFile(LOCAL_RES_PATH + "AssetBundles");
                if (assetBundles != null)
                {
                    _UIABDict.Add("AssetBundles", assetBundles);
                }
            }
            else
            {
                assetBundles = _UIABDict["AssetBundles"];
               
            }

            // GetAllDependencies returns the full recursive list, so one pass loads the whole
            // chain. A missing manifest bundle gives a null reference here, which the catch logs
            // and turns into a null result.
            var Dependencies = assetBundles.LoadAsset<AssetBundleManifest>("AssetBundleManifest").GetAllDependencies(abName);
            // Dependencies are opened synchronously and cached before the requested bundle, and
            // one that fails to open is skipped without a log. Example: if ui_main depends on
            // common and font and only common is cached, only font is opened here.
            foreach (string muName in Dependencies)
            {
                if (!IsContains(muName))
                {
                    var myLoadedAssetBundle = AssetBundle.LoadFromFile(LOCAL_RES_PATH + muName);
                    if (myLoadedAssetBundle != null)
                    {
                        _UIABDict.Add(muName, myLoadedAssetBundle);
                    }
                }
            }

            AssetBundle myLoadedAssetBundle2 = null;
            if (!IsContains(abName))
            {
                // A missing or unreadable file gives null, which is not cached and is returned to
                // the caller; the log below still reports a first load.
                myLoadedAssetBundle2 = AssetBundle.LoadFromFile(path);
                if (myLoadedAssetBundle2 != null)
                {
                    _UIABDict.Add(abName, myLoadedAssetBundle2);
                }
                SystemHelp._Instance.DebugABLoad("第一次加载AB包：" + abName);
            }
            else
            {
                myLoadedAssetBundle2 = _UIABDict[abName];
                SystemHelp._Instance.DebugABLoad("第二次加载AB包：" + abName);
            }
            return myLoadedAssetBundle2;
        }
        catch (Exception e)
        {
            // The bundle name and exception message are passed as format arguments; every failure
            // in this method reaches callers as null.
            SystemHelp._Instance.DebugError("AB包加载出错：{0} {1}", abName, e.Message);
            return null;
        }

    }

    [LuaCallCSharp]
    public AssetBundle LoadUIAssetBundle(string abName)
    {
        try
        {
            var assetBundles = GetAssetBundle(abName);
            return assetBundles;

        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public GameObject AssetBundleLoad(string abName, string Name)
    {
        try
        {
            // Shared pattern for the typed loaders below: get the bundle with its dependencies,
            // log and return null if it is missing, then load one asset by name.
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "是空的");
                return null;
            }
            GameObject go = assetBundles.LoadAsset<GameObject>(Name);
            // A missing asset is logged but null is still returned, so callers must check the
            // result.
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public Sprite AssetBundleLoadSprite(string abName, string Name)
    {
        try
        {

            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "是空的");
                return null;
            }
            Sprite go = assetBundles.LoadAsset<Sprite>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public void StartAssetBundleLoadSpriteAsync(string abName, string Name, GameObject item)
    {
        // Runs in one call rather than as a coroutine. The renderer's sprite is set only when one
        // was found, so a failed load keeps the previous sprite.
        Sprite sprite = AssetBundleLoadSprite(abName,Name);
        if (sprite != null)
        {
            item.GetComponent<SpriteRenderer>().sprite = sprite;
        }
    }

    [LuaCallCSharp]
    public IEnumerator AssetBundleLoadSpriteAsync(string abName, string Name, GameObject item)
    {
        // Must be run with StartCoroutine by the caller; it yields while bundles open and sets the
        // sprite when done.
        string path = LOCAL_RES_PATH + abName;
        AssetBundle assetBundles;
        {
            // Bundle lookup order: the cache first, then an asynchronous open of the file, then
            // one more asynchronous attempt, then GetAssetBundle.
            if (IsContains(abName))
            {
                assetBundles = _UIABDict[abName];
                SystemHelp._Instance.DebugABLoad("包含这个大图");
            }
            else
            {
                SystemHelp._Instance.DebugABLoad("加载这个大图");
                var bundleLoadRequest = AssetBundle.LoadFromFileAsync(path);
                yield return bundleLoadRequest;
                assetBundles = bundleLoadRequest.assetBundle as AssetBundle;
            }

            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugABLoad("再次加载这个大图");
                var bundleLoadRequest = AssetBundle.LoadFromFileAsync(path);
                yield return bundleLoadRequest;
                assetBundles = bundleLoadRequest.assetBundle as AssetBundle;
            }

            if (assetBundles == null)
            {
                // Only this last attempt opens the bundle's dependencies, and it caches the result
                // itself.
                assetBundles = GetAssetBundle(abName);
                if (assetBundles == null)
                {
                    SystemHelp._Instance.DebugError("再次加载AB包的" + abName + "是空的");
                }
            }
        }

        if (assetBundles==null)
        {
            SystemHelp._Instance.DebugError(abName + "实在加载不出来");
            yield break;
        }

        // Checked again because a bundle opened asynchronously is not yet cached, and another load
        // may have cached the same name while this coroutine waited; adding a duplicate key would
        // throw.
        if (!IsContains(abName))
        {
            _UIABDict.Add(abName, assetBundles);
        }

        Sprite go = assetBundles.LoadAsset<Sprite>(Name);
        if (go == null)
        {
            SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
        }
        // Assigned even when null, so a missing sprite clears the renderer rather than keeping the
        // old one.
        item.GetComponent<SpriteRenderer>().sprite = go;
    }


    [LuaCallCSharp]
    public AudioClip AssetBundleLoadAudioClip(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            // Same flow as AssetBundleLoad, for an AudioClip; AudioManager gets every clip through
            // this method.
            AudioClip go = assetBundles.LoadAsset<AudioClip>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public VideoClip AssetBundleLoadVideoClip(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            VideoClip go = assetBundles.LoadAsset<VideoClip>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public Texture AssetBundleLoadRenderTexture(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "是空的");
                return null;
            }
            // Loads as the base Texture type, so a Texture2D, a RenderTexture or any other texture
            // asset with this name matches.
            Texture go = assetBundles.LoadAsset<Texture>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public RuntimeAnimatorController AssetBundleLoadAnimatorController(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            RuntimeAnimatorController go = assetBundles.LoadAsset<RuntimeAnimatorController>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public AnimationClip AssetBundleLoadAnimationClip(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            AnimationClip go = assetBundles.LoadAsset<AnimationClip>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "都是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public Material AssetBundleLoadMaterial(string abName, string Name, string sha)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            Material go = assetBundles.LoadAsset<Material>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "是空的");
            }

            // Shader.Find looks the shader up by name among those available at runtime and may
            // return null. If the material itself is missing, this assignment throws and the catch
            // returns null.
            go.shader = Shader.Find(sha);
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public SkeletonDataAsset AssetBundleLoadSkeletonDataAsset(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的");
                return null;
            }
            // SkeletonDataAsset comes from Spine's Unity runtime; same flow as the other typed
            // loaders.
            SkeletonDataAsset go = assetBundles.LoadAsset<SkeletonDataAsset>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public Texture2D AssetBundleLoadTexture2D(string abName, string Name)
    {
        try
        {
            AssetBundle assetBundles = GetAssetBundle(abName);
            if (assetBundles == null)
            {
                SystemHelp._Instance.DebugError( "AB包的" + abName + "是空的" );
                return null;
            }
            Texture2D go = assetBundles.LoadAsset<Texture2D>(Name);
            if (go == null)
            {
                SystemHelp._Instance.DebugError("AB包的" + abName + "/" + Name + "是空的");
            }
            return go;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    [LuaCallCSharp]
    public bool IsContains(string abname)
    {

        // A key mapped to null, including a bundle Unity has since destroyed, counts as absent and
        // is removed, so the loaders reopen the file instead of using a dead reference.
        if (_UIABDict.ContainsKey(abname))
        {
            if (_UIABDict[abname] != null)
            {
                return true;
            }
            else
            {
                _UIABDict.Remove(abname);
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    [LuaCallCSharp]
    public bool IsGLoadContains(string abname)
    {
        // Same check and pruning as IsContains, applied to _GLoadDict.
        if (_GLoadDict.ContainsKey(abname))
        {
            if (_GLoadDict[abname] != null)
            {
                return true;
            }
            else
            {
                _GLoadDict.Remove(abname);
                return false;
            }
        }
        else
        {
            return false;
        }
    }

}
