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
            // This polls every frame until the requested scene becomes the active one.
            if (_IsCheckScene)
            {

                if (SceneManager.GetActiveScene().name == _LoadSceneName.ToString())
                {
                    // The flag and target are cleared before LoadSceneOver runs, so completion
                    // fires once and the switch sees None.
                    _IsCheckScene = false;
                    _LoadSceneName = SceneNameType.None;
                    LoadSceneOver();
                }
                else
                {
                    if(_LoadSceneName != SceneNameType.None)
                    {
                        // This runs on every frame while the target scene is not yet active, not
                        // just once.
                        LoadSceneComing();
                    }
                }
            }
        }

        // 加载场景
        public void LoadNextScene(SceneNameType sceneName)
        {
            // A new request replaces any pending one. Only the latest target is watched.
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
