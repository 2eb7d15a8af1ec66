/*
 * Adds a StoryView component to a GameObject only if it has none, and fills StoryView's static
 * story fields from string arguments, parsing the numeric ones to int.
 */
using UnityEngine;

namespace HotFix_Project
{
    /// <summary>
    /// 添加 故事界面的热更资源类  游戏开始故事
    /// </summary>
    public class AddStoryView
    {
        public static void Add(GameObject go)
        {
            if (go.GetComponent<StoryView>() == null)
                go.AddComponent<StoryView>();
        }

        /// <summary>
        /// 初始化故事 参数
        /// </summary>
        public static void InitStory(string coin, string nickName,string item, string itemname, string num, string panel,string state)
        {
            // int.Parse throws on non-numeric input, so a bad value stops setup partway; for
            // example, a bad num leaves coin, nickname, item and item name already set.
            StoryView._Coin = int.Parse(coin);
            StoryView._NickName = nickName;
            StoryView._ItemId = int.Parse(item);
     
            StoryView._ItemName = itemname;
            StoryView._ItemCount = int.Parse(num);
            StoryView._StoryStage =int.Parse(state);
            StoryView._ReturnPanel= panel;
         
        }
    }

}
