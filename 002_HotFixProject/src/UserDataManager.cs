/*
 * Player data manager that only publishes itself as a static instance on Awake; Start and Update
 * do nothing.
 */
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 玩家数据管理
    /// </summary>
    public class UserDataManager : MonoBehaviour
    {
        public static UserDataManager _Instance;



        private void Awake()
        {
            _Instance = this;
        }
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
