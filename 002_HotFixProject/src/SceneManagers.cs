/*
 * Polls every frame after LoadNextScene until the active scene's name matches the requested
 * SceneNameType. Until then it calls LoadSceneComing each frame, and it calls LoadSceneOver once
 * on a match. Both callbacks switch on the stored target. The class only watches and starts no
 * load itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace HotFix_Project
{
    public class SceneManagers : MonoBehaviour
    {
        public static SceneManagers _Instance;

        private SceneNameType _LoadSceneName;

        bool _IsCheckScene=false;
   
        private void Awake()
        {
            _Instance = this;
        }
        void Start()
        {

        }

        void Update()
        {
            if (_IsCheckScene)
            {

                // The comparison uses the enum member's name, so each SceneNameType member must be
                // spelled exactly like its scene's name.
                if (SceneManager.GetActiveScene().name == _LoadSceneName.ToString())
                {
                    // The flag is cleared before LoadSceneOver runs, so completion fires once; the
                    // target is cleared after it, so the switch sees the scene that loaded.
                    _IsCheckScene = false;
                    LoadSceneOver();
                    _LoadSceneName = SceneNameType.None;
                }
                else
                {
                    // With None as the target, checking keeps running without callbacks until a
                    // real target is set.
                    if(_LoadSceneName != SceneNameType.None)
                    {
                        LoadSceneComing();
                    }
                }
            }
        }

        // 加载场景
        public void LoadNextScene(SceneNameType sceneName)
        {
            // Calling this again before a match replaces the target, so only the latest request is
            // watched.
            _LoadSceneName = sceneName;
            _IsCheckScene = true;
        }

        private void LoadSceneOver()
        {
            switch (_LoadSceneName)
            {
                case SceneNameType.None:
                    break;
            }
        }
        private void LoadSceneComing()
        {
            switch (_LoadSceneName)
            {
                case SceneNameType.None:
                    break;
            }
        }
    }
}
