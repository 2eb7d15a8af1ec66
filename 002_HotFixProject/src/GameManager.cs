/*
 * A MonoBehaviour that publishes itself as a static instance on Awake, loads all Excel data, and
 * then adds the scene and player-data managers to its own GameObject.
 */
using UnityEngine;

namespace HotFix_Project
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// 管理器单粒
        /// </summary>
        public static GameManager _Instance;

        /// <summary>
        /// excel数据管理
        /// </summary>
        public ExcelDataManager _ExcelDataManager;

        /// <summary>
        /// 游戏助手
        /// </summary>
        public GameHelp _GameHelp;

        private void Awake()
        {
            // This is set first, so code reached from the calls below can already use
            // GameManager._Instance.
            _Instance = this;
          

            //创建Excel数据管理器
            _ExcelDataManager = new ExcelDataManager();
            // Data loads before the managers are added, so their Awake methods, which run inside
            // AddComponent, find it ready.
            _ExcelDataManager.LoadAll();

            _GameHelp = new GameHelp();

            gameObject.AddComponent<SceneManagers>();//添加场景管理器
            gameObject.AddComponent<UserDataManager>();//玩家数据管理器

        }
    }
}
