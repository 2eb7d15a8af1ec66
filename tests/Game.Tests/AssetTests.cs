/*
 * Checks the asset-bundle loader ABLoad and the table reader ExcelDataManager against the
 * installed test resources, asserting both the returned objects and the lines that land in Logs.
 * Loader does the shared setup: resources are installed, a SystemHelp gets _DebugError set, and an
 * ABLoad is marked to survive scene loads. The two ABLoad tests then drive that loader directly,
 * with Host.Frame advancing the engine wherever loading is deferred.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class AssetTests : GameTest
    {
        ABLoad Loader()
        {
            InstallResources();
            Make<SystemHelp>()._DebugError = true;
            var ab = Make<ABLoad>();
            // Without DontDestroyOnLoad, the scene switch in the second test would destroy the
            // loader along with the old scene's objects, as it destroys "Old".
            Object.DontDestroyOnLoad(ab);
            return ab;
        }

        [Fact]
        public void ABLoad_loads_bundles_with_their_dependencies_once_and_answers_null_for_what_is_missing()
        {
            ABLoad ab = Loader();
            AssetBundle scenes = ab.GetAssetBundle("scenes");
            // Asking for scenes loads the manifest bundle first, then the dependencies sound and
            // prefabs, then scenes itself. The key order pins that sequence and shows that no
            // bundle went in twice.
            Assert.Equal(new[] { "AssetBundles", "sound", "prefabs", "scenes" }, ab._UIABDict.Keys);
            Assert.Same(scenes, ab.GetAssetBundle("scenes"));

            Assert.NotNull(ab.AssetBundleLoad("prefabs", "Music").GetComponent<Audios>());
            Assert.Equal("Coin", ab.AssetBundleLoadSprite("prefabs", "Coin").name);
            Assert.Equal(0.3f, ab.AssetBundleLoadAudioClip("sound", "Click").length);
            Assert.Equal(3f, ab.AssetBundleLoadVideoClip("prefabsmovies", "Movie").length);
            Assert.Equal(1280, ab.AssetBundleLoadRenderTexture("prefabsmovies", "Movie").width);
            Assert.Equal(128, ab.AssetBundleLoadTexture2D("prefabsmovies", "Click").height);
            Assert.Equal(0.4f, ab.AssetBundleLoadAnimationClip("prefabsmovies", "Click").length);
            Assert.Equal("Click", ab.AssetBundleLoadAnimatorController("prefabsmovies", "Click").name);
            Assert.Equal("Sprites/Default", ab.AssetBundleLoadMaterial("prefabsmovies", "Effect", "Sprites/Default").shader.name);

            // These are three failure paths. A missing asset in a loaded bundle gives null and the
            // loader's own error. A missing bundle gives the engine's archive error for the path
            // GetPath builds, followed by the loader's empty-bundle error.
            Assert.Null(ab.AssetBundleLoad("prefabs", "Nothing"));
            Assert.Null(ab.AssetBundleLoadMaterial("prefabsmovies", "Nothing", "Sprites/Default"));
            Assert.Null(ab.AssetBundleLoadAudioClip("nothing", "Click"));
            Assert.Contains("Error: AB包的prefabs/Nothing是空的", Logs);
            Assert.Contains("Error: Unable to open archive file: " + ab.GetPath("nothing"), Logs);
            Assert.Contains("Error: AB包的nothing是空的", Logs);
        }

        [Fact]
        public void ABLoad_switches_scenes_sets_sprites_and_unloads_each_cache()
        {
            ABLoad ab = Loader();
            var old = new GameObject("Old");
            ab.LoadScence("scenes", "LoginScene");
            // The first switch needs a frame before the scene changes; the destroyed old object
            // then tests false through the engine's null check.
            Host.Frame();
            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.False(old);
            var again = new GameObject("Again");
            ab.LoadScence("scenes", "LoginScene"); // the cached bundle: no second file load, the switch is at once
            Assert.False(again);

            var sr = new GameObject("Item").AddComponent<SpriteRenderer>();
            ab.StartAssetBundleLoadSpriteAsync("prefabs", "Coin", sr.gameObject);
            Assert.Equal("Coin", sr.sprite.name);
            ab.ABUnloat("prefabs");
            Assert.False(ab.IsContains("prefabs"));
            // Unloading the bundle destroys the sprite taken from it. The test uses == because the
            // sprite is a destroyed engine object, not a null reference, which Assert.Null would
            // not detect.
            Assert.True(sr.sprite == null);
            // The coroutine form does nothing until the next frame, unlike
            // StartAssetBundleLoadSpriteAsync above, which set the sprite before returning. That
            // frame also puts prefabs back into the cache.
            ab.StartCoroutine(ab.AssetBundleLoadSpriteAsync("prefabs", "Coin", sr.gameObject));
            Assert.True(sr.sprite == null);
            Host.Frame();
            Assert.Equal("Coin", sr.sprite.name);
            Assert.True(ab.IsContains("prefabs"));

            // _GLoadDict is filled by hand so that GLoadUnLoad and GLoadAllUnLoad can be tested
            // apart from _UIABDict.
            foreach (string name in new[] { "sound", "prefabsmovies" })
                ab._GLoadDict[name] = AssetBundle.LoadFromFile(ab.GetPath(name));
            AssetBundle sound = ab._GLoadDict["sound"];
            ab.GLoadUnLoad("sound");
            Assert.False(ab.IsGLoadContains("sound"));
            Assert.True(sound == null);
            // UnLoadAllAssetBundles clears _UIABDict but leaves the _GLoadDict entry.
            // IsGLoadContains then answers false for that key and, as the next assertion shows,
            // removes it.
            ab.UnLoadAllAssetBundles();
            Assert.Empty(ab._UIABDict);
            Assert.True(ab._GLoadDict.ContainsKey("prefabsmovies"));
            Assert.False(ab.IsGLoadContains("prefabsmovies"));
            Assert.Empty(ab._GLoadDict);

            ab._GLoadDict["sound"] = AssetBundle.LoadFromFile(ab.GetPath("sound"));
            sound = ab._GLoadDict["sound"];
            ab.GLoadAllUnLoad();
            Assert.Empty(ab._GLoadDict);
            Assert.True(sound == null);
        }

        [Fact]
        public void ExcelDataManager_reads_the_story_list_from_the_platforms_folder()
        {
            // With _IsAndroid false, the tables come from the repository's platform folder, where
            // story 3 has read 0.
            Root._IsAndroid = false;
            var data = new ExcelDataManager();
            data.LoadAll();
            Assert.Equal(new[] { 1, 2, 3 }, data.GetStoryListItemAll().Select(s => s.id));
            ExcelData.StoryListItem third = data.GetStoryListItemByID(3);
            Assert.Equal(("城南旧事", 0, "2"), (third.name, third.read, third.serverid));
            // An unknown id gives null and logs the error asserted next.
            Assert.Null(data.GetStoryListItemByID(9));
            Assert.Contains("Error: can't find the id 9 in StoryList", Logs);

            Root._IsAndroid = true;
            // Before resources are installed, the Android path has no file, and LoadAll lets
            // FileNotFoundException escape. After InstallResources it reads the installed copy, in
            // which two stories have read 1.
            Assert.Throws<FileNotFoundException>(() => new ExcelDataManager().LoadAll());
            InstallResources();
            data = new ExcelDataManager();
            data.LoadAll();
            Assert.Equal(2, data.GetStoryListItemAll().Count(s => s.read == 1));
        }
    }
}
