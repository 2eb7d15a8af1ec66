/*
 * Runs a story-reading screen built on FairyGUI: players pick a module, browse a list of stories,
 * read one, and may copy it into their own library or reward its author. Awake builds the UI and
 * caches its children. OnEnable applies the static _StoryStage. Start loads the readable story
 * rows, the file paths, the Lua callbacks and the click handlers. Entry buttons either ask to
 * confirm the coin cost (stage 2) or call DownLoadOrSet. Network callbacks fill the story lists,
 * point _SelectStoryList at one of them and call SetList to render it. Clicking a row reads the
 * text from a local or downloaded file, and a coroutine then fills the reading pane and decides
 * whether copy and reward are offered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using FairyGUI;
using ExcelData;

namespace HotFix_Project
{
    public enum SceneNameType
    {
        None,
    }
    /// <summary>
    /// Value type, so each List.Add stores its own copy; this is why the response loops below can
    /// reuse one local item for every entry without later entries overwriting earlier ones.
    /// </summary>
    public struct StoryItems
    {
        public int storyId;
        public string authorId;
        public string authorName;
        public string storyName;
        public int rankNum;
        public int serverId;
    }
    public class StoryView : MonoBehaviour
    {
        /// <summary>
        /// Public story list, with ranked stories in descending rankNum order followed by unranked
        /// (rank 0) ones in reply order; it is fetched only while empty and reused afterwards.
        /// </summary>
        List<StoryItems> _StoryDataLsit;
        /// <summary>
        /// Stories the player already owns; ShowCopy hides the copy button for any storyId found
        /// here.
        /// </summary>
        List<StoryItems> _HaveStoryItem;
        /// <summary>
        /// Stories the player has already rewarded; ShowPayReward hides the reward button for any
        /// storyId found here.
        /// </summary>
        List<StoryItems> _HavePayRewardItem;
        List<StoryItems> _StoryLastWTopTen;
        /// <summary>
        /// Excel rows with read == 1, in table order; GetStoryUserNameBack matches reply entry i to
        /// row i, so this order must not change between request and reply.
        /// </summary>
        List<StoryListItem> _StoryItem;
        /// <summary>
        /// Folder for cached story .txt files, chosen per platform in Start.
        /// </summary>
        string LOCAL_RES_PATH;
        string SERVER_PATH;
        /// <summary>
        /// Set to true as the last step of Start, once handlers and Lua functions are bound.
        /// </summary>
        public bool _StartOver = false;
        /// <summary>
        /// The five Lua globals below are looked up once in Start and called by the callbacks and
        /// handlers.
        /// </summary>
        LuaFunction luaShowPanel;
        LuaFunction luaShowTip;
        LuaFunction luaSendCoin;
        LuaFunction luaSendItem;
        LuaFunction luaSDKYuedu;//SDK数据上报事件
        /// <summary>
        /// When non-empty, the Panel1 quit button asks Lua to show this panel instead of returning
        /// to module selection.
        /// </summary>
        public static string _ReturnPanel = "";
        /// <summary>
        /// Coin balance shown in confirmations and checked locally before entering or rewarding;
        /// refreshed from server replies.
        /// </summary>
        public static int _Coin;
        public static string _NickName;
        public static int _ItemId;
        public static string _ItemName;
        public static int _ItemCount;
        /// <summary>
        /// Static so it can be set before the component is enabled; OnEnable and SetList copy it
        /// into the ShowStage controller.
        /// </summary>
        public static int _StoryStage;
        int _EnterCoin = 100;//进入说书人模块的花销
        int _CopyPrice = 1;//誊抄私家收藏书籍花销
        /// <summary>
        /// Custom reward amount; confirm case 3 accepts only 500 to 1000.
        /// </summary>
        int _PayRewardPrice = 1000;//用户自定义打赏金额
        /// <summary>
        /// Holds a reference to one of the story lists, not a copy, so the rendered rows follow
        /// whichever list was assigned last.
        /// </summary>
        public List<StoryItems> _SelectStoryList;
        /// <summary>
        /// Story currently open in the reading pane; copy and reward requests take their ids from
        /// it.
        /// </summary>
        public StoryItems _SelectStory;
        //头部UI
        public UIPanel _Panel;
        public GComponent _UI;
        public GLabel _Panel1;
        public GLabel _Panel2;
        public GList _List;
        public GTextField _BookName;
        public GTextField _ByName;
        public GLabel _Txt;
        public GButton _Copy;
        public GLabel _Wait;
        /// <summary>
        /// Exactly two entry buttons, named Btn_1 and Btn_2; OnClickEnterModule reads the stage
        /// number from the name suffix.
        /// </summary>
        public GButton[] _Btn;
        public GButton _QuitPanel2;
        public GButton _QuitPanel1;
        public GButton _PayReward;
        public Controller _ShowStoryCon;//0:列表Panel1; 1:故事内容Panel2
        public Controller _ShowStageCon;//0：备选模式; 1：管理员模式; 2：公共说书人模块

        public GLabel _SurePanel;
        public GButton _SurePanelSure;
        public GButton _SurePanelCancel;
        public GTextField _SurePanelTxt;
        public Controller _SurePanelTypeCon;
        /// <summary>
        /// Its selected index doubles as the pending action, which OnClickSurePanelSure reads to
        /// decide what Sure does.
        /// </summary>
        public Controller _ShowSurePanelCon;
        public GTextInput _SurePanelPutPrice;
        /// <summary>
        /// Creates the lists and default prices, loads the UI package, builds the StoryCom
        /// component and caches every child and controller that the rest of the class uses.
        /// </summary>
        void Awake()
        {
            _StoryItem = new List<StoryListItem>();
            _StoryDataLsit = new List<StoryItems>();
            _HaveStoryItem = new List<StoryItems>();
            _HavePayRewardItem = new List<StoryItems>();
            _StoryLastWTopTen = new List<StoryItems>();
            _SelectStoryList = new List<StoryItems>();
            _StartOver = false;
            _EnterCoin = 100;
            _CopyPrice = 1;
            _PayRewardPrice = 1000;
            // Loads the story_ui bundle as a UI package only when ABLoad reports it is not already
            // present.
            if (!ABLoad._Instance.IsContains("story_ui"))
                UIPackage.AddPackage(ABLoad._Instance.LoadUIAssetBundle("story_ui"));
            _Panel = this.GetComponent<UIPanel>();
            _Panel.packageName = "Story";
            _Panel.componentName = "StoryCom";
            _Panel.SetSortingOrder(0, true);
            _Panel.CreateUI();
            _UI = _Panel.ui;
            //
            _Panel1 = _UI.GetChild("Panel1").asLabel;
            _List = _Panel1.GetChild("List").asList;

            _Panel2 = _UI.GetChild("Panel2").asLabel;
            _BookName = _Panel2.GetChild("BookName").asTextField;
            _ByName = _Panel2.GetChild("ByName").asTextField;
            _Txt = _Panel2.GetChild("Txt").asLabel;
            _Copy = _Panel2.GetChild("Copy").asButton;
            //
            _ShowStoryCon = _UI.GetController("ShowStory");
            _ShowStageCon = _UI.GetController("ShowStage");
            _Wait = _UI.GetChild("Wait").asLabel;
            _QuitPanel2 = _Panel2.GetChild("Quit").asButton;
            _QuitPanel1 = _Panel1.GetChild("Quit").asButton;
            _PayReward = _Panel2.GetChild("Pay").asButton;

            // The loop maps index 0 to Btn_1 and index 1 to Btn_2.
            _Btn = new GButton[2];
            for (int i = 0; i < _Btn.Length; i++)
            {
                _Btn[i] = _UI.GetChild("Btn_" + (i + 1)).asButton;
            }

            //
            _ShowSurePanelCon = _UI.GetController("SurePanel");
            _SurePanel = _UI.GetChild("SurePanel").asLabel;
            _SurePanelSure = _SurePanel.GetChild("Sure").asButton;
            _SurePanelCancel = _SurePanel.GetChild("Cancel").asButton;
            _SurePanelTxt = _SurePanel.GetChild("title").asTextField;
            _SurePanelTypeCon = _SurePanel.GetController("ShowType");
            // The price input sits inside the PutPrice component, so its title child is fetched as
            // the text input.
            _SurePanelPutPrice = _SurePanel.GetChild("PutPrice").asCom.GetChild("title").asTextInput;
            _SurePanel.GetController("ShowNumPrice").selectedIndex = 2;   //自定义数值赋值
    }

        /// <summary>
        /// Runs on every enable: it closes the confirmation panel and hides the wait indicator,
        /// then stage 2 first asks to pay the entry cost, stage 1 loads the owned library, and
        /// stage 0 stays on module selection.
        /// </summary>
        void OnEnable()
        {
            _ShowStageCon.selectedIndex = _StoryStage;
            _ShowSurePanelCon.selectedIndex = 0;
            _Wait.visible = false;
            if (_StoryStage == 2)//说书人模块
            {
                ShowSurePanel(1, "");
            }
            else if (_StoryStage == 1)//管理员模块
            {
                DownLoadOrSet(1);
            }

        }

        // Use this for initialization
        void Start()
        {
            // Only rows flagged read == 1 are kept, and the order of these rows sets the order of
            // the name request.
            foreach (var t in GameManager._Instance._ExcelDataManager.GetStoryListItemAll())
            {
                if (t.read == 1)
                {
                    _StoryItem.Add(t);
                }
            }

            SERVER_PATH = "https://storage.example/StoreTxt/";
            // Android caches texts under persistentDataPath; other platforms use a folder under
            // the project's Resources.
            if (Root._IsAndroid)
            {
                LOCAL_RES_PATH = Application.persistentDataPath + "/";
            }
            else
            {
                LOCAL_RES_PATH = Application.dataPath + "/Resources/StoryTxt/";
            }

            luaShowPanel = AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallLuaShowPanel");
            luaShowTip = AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallLuaShowTip");
            luaSendCoin = AddLuaScript.luaEnv.Global.Get<LuaFunction>("SendCoin");
            luaSendItem = AddLuaScript.luaEnv.Global.Get<LuaFunction>("ToGetAwardItems");
            luaSDKYuedu = AddLuaScript.luaEnv.Global.Get<LuaFunction>("CallYuedu");

            // Logic handlers are bound here, and ClickSound then adds sound handlers to the same
            // events.
            _List.onClickItem.Add(OnClickListItem);
            _Copy.onClick.Add(OnClickCopy);
            _QuitPanel2.onClick.Add(OnClickQuitPanel2);
            _QuitPanel1.onClick.Add(OnClickQuitPanel1);
            _PayReward.onClick.Add(OnClickPayReward);

            _SurePanelSure.onClick.Add(OnClickSurePanelSure);
            _SurePanelCancel.onClick.Add(OnClickSurePanelCancel);
            for (int i = 0; i < _Btn.Length; i++)
            {
                _Btn[i].onClick.Add(OnClickEnterModule);
            }
            //
            ClickSound();

            // As a virtual list, only visible rows exist as objects and RenderListItem fills them
            // by data index; OnClickListItem has to convert child indexes for this reason.
            _List.SetVirtual();
            _StartOver = true;

        }
        /// <summary>
        /// Disabling returns both controllers to the list pane and module selection, so the next
        /// enable starts clean.
        /// </summary>
        private void OnDisable()
        {
            OnClickQuitPanel();
        }
        // Update is called once per frame
        void Update()
        {

        }

        #region 网络回调 Netetive Call Back
        //获取书名、作者名投入面板展示
        void GetStoryUserNameAll()
        {
            // The StoryUN request carries the row count, then one (userId, id) pair per row in
            // _StoryItem order.
            ProtocolBytes protocolBytes = new ProtocolBytes();
            protocolBytes.AddString("StoryUN");
            protocolBytes.AddInt(_StoryItem.Count);
            if (_StoryItem.Count > 0)
            {
                for (int i = 0; i < _StoryItem.Count; i++)
                {
                    protocolBytes.AddString(_StoryItem[i].userId);
                    protocolBytes.AddInt(_StoryItem[i].id);
                }
            }

            NetMgr._SrvConn.Send(protocolBytes, GetStoryUserNameBack);
        }
        /// <summary>
        /// Reads a count, then one (author id, rank) pair per story, and builds the sorted public
        /// list from them; the reply must list stories in request order and no more than
        /// _StoryItem.Count of them, since entry i is paired with row i.
        /// </summary>
        void GetStoryUserNameBack(ProtocolBytes protocolBytes)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            int start = 0;
            string protoName = protocolBytes.GetString(start, ref start);
            int result = protocolBytes.GetInt(start, ref start);
            string id, cont;
            int rankNum = 0;
            var notrankedList = new List<StoryItems>();//未上榜的作品列表
            if (result > 0)
            {
                for (int i = 0; i < result; i++)
                {
                    id = protocolBytes.GetString(start, ref start);
                    rankNum = protocolBytes.GetInt(start, ref start);
                    Debug.Log("文本热度：" + rankNum);
                    StoryItems item = FormatStoryData(i, id, rankNum);//类型封装
                    // Rank 0 stories are held back and appended at the end, after all ranked
                    // stories.
                    if (item.rankNum == 0)
                        notrankedList.Add(item);
                    else
                    {
                        if (_StoryDataLsit.Count == 0)
                            _StoryDataLsit.Add(item);
                        else
                        {
                            bool inserted = false;
                            for (int j = 0; j < _StoryDataLsit.Count; j++)
                            {
                                // Inserts before the first entry whose rank is not higher, so
                                // order stays descending and a new tie goes ahead of earlier equal
                                // ranks. Example: [9,5,5] with rank 5 gives [9,5(new),5,5]; with
                                // rank 2 no slot matches and it is appended.
                                if (item.rankNum >= _StoryDataLsit[j].rankNum)
                                {
                                    _StoryDataLsit.Insert(j, item);
                                    inserted = true;
                                    break;
                                }
                            }
                            if (!inserted)
                                _StoryDataLsit.Add(item);
                        }
                    }
                }
            }

            //将未上榜作品追加进行判断
            for (int i = 0; i < notrankedList.Count; i++)
                _StoryDataLsit.Add(notrankedList[i]);
            // This assignment shares the list rather than copying it.
            _SelectStoryList = _StoryDataLsit;
            SetList();
        }

        //封装书目数据
        StoryItems FormatStoryData(int index, string id, int rankNum)
        {
            StoryItems item;
            item.storyId = _StoryItem[index].id;
            item.storyName = _StoryItem[index].name;
            item.authorId = id;
            item.authorName = _StoryItem[index].username;
            item.rankNum = rankNum;
            item.serverId = int.Parse(_StoryItem[index].serverid);
            return item;
        }

        //进入说书人模块获取信息
        void EnterStory()
        {
            // StoryEnter is sent with no arguments, and StoryEnterBack handles the reply.
            NetEvent._Instant.SendDataM(StoryEnterBack, "StoryEnter");
        }

        /// <summary>
        /// Reads up to three status ints, and all must be 1 before the new coin balance is read;
        /// that balance goes to Lua SendCoin and into _Coin. A failure at each level shows its own
        /// tip.
        /// </summary>
        void StoryEnterBack(ProtocolBytes protocolBytes)
        {

            int start = 0;
            _Wait.visible = false;
            ProtocolBytes returnBytes = protocolBytes;
            string protoName = returnBytes.GetString(start, ref start);
            int staus = returnBytes.GetInt(start, ref start);
            if (staus == 1)
            {
                staus = returnBytes.GetInt(start, ref start);
                if (staus == 1)
                {
                    staus = returnBytes.GetInt(start, ref start);
                    if (staus == 1)
                    {
                        int coin = returnBytes.GetInt(start, ref start);
                        luaSendCoin.Call(coin, "进入说书人");
                        _Coin = coin;
                    }
                    else
                    {
                        luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "银两不足！！！");
                    }
                }
                else
                {
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "数据发生错误\n[1102110101011]");
                }
            }
            else
            {
                luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "发生错误\n[1102110101011]");
            }
        }

        //向服务器发送打赏情况
        void RewardStory(int storyId, string authorId, int serverid)
        {
            // StoryReward carries the story id, author id and server id of the story to reward.
            NetEvent._Instant.SendDataM(RewardStoryBack, "StoryReward", storyId, authorId, serverid);
        }

        /// <summary>
        /// Reads up to four nested status ints. When all are 1 it reads the new balance and the
        /// story id and records the story as rewarded. Level two failing means the player's own
        /// work, which is also recorded so the button stays hidden; level three means already
        /// rewarded; level four means too few coins.
        /// </summary>
        void RewardStoryBack(ProtocolBytes protocolBytes)
        {
            int start = 0;
            _Wait.visible = false;
            StoryItems item = new StoryItems();
            ProtocolBytes returnBytes = protocolBytes;
            string protoName = returnBytes.GetString(start, ref start);
            int staus = returnBytes.GetInt(start, ref start);
            if (staus == 1)
            {
                staus = returnBytes.GetInt(start, ref start);
                if (staus == 1)
                {
                    staus = returnBytes.GetInt(start, ref start);
                    if (staus == 1)
                    {
                        staus = returnBytes.GetInt(start, ref start);
                        if (staus == 1)
                        {
                            int coin = returnBytes.GetInt(start, ref start);//花费银两
                            item.storyId = int.Parse(returnBytes.GetString(start, ref start));//故事id号
                            // The story name and author name come from the Excel row, authorId is
                            // left blank, and rankNum and serverId keep their default 0.
                            var model = GameManager._Instance._ExcelDataManager.GetStoryListItemByID(item.storyId);
                            item.storyName = model.name;
                            item.authorName = model.username;
                            item.authorId = "";

                            _HavePayRewardItem.Add(item);
                            _PayReward.visible = false;
                            luaSendCoin.Call(coin, "说书人打赏");
                            _Coin = coin;
                            luaShowTip.Call((int)LuaToolTipCode.tipAutoFadeOut, "打赏成功");
                        }
                        else
                        {
                            luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "银两不足！！！");
                        }
                    }
                    else
                    {
                        luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "已经打赏过");
                    }
                }
                else
                {
                    _HavePayRewardItem.Add(_SelectStory);
                    _PayReward.visible = false;
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "无法打赏自己的作品");
                }
            }
            else
            {
                luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "发生错误\n[1102110101021]");
            }
        }

        //获取服务器文本内容与誊抄情况
        void CopyStory(string authorId, int storyId, int serverId)
        {
            // StoryCopy carries author id, story id and server id, and CopyStoryBack reads one
            // status code from the reply.
            NetEvent._Instant.SendDataM(CopyStoryBack, "StoryCopy", authorId, storyId, serverId);
        }

        /// <summary>
        /// Only status 4 has a payload after the status (item id, item count, story id), so it is
        /// read before the switch. Status 0 is bad player data, 2 is already bought and 3 is too
        /// few resources; any other code shows no tip but still hides the wait indicator.
        /// </summary>
        void CopyStoryBack(ProtocolBytes protocolBytes)
        {
            int start = 0;
            int itemCount = 0;//物品数量
            int itemId = 0;//物品id
            StoryItems item = new StoryItems();
            ProtocolBytes returnBytes = protocolBytes;
            string protoName = returnBytes.GetString(start, ref start);
            int staus = returnBytes.GetInt(start, ref start);
            if (staus == 4)
            {
                itemId = returnBytes.GetInt(start, ref start);//物品ID
                itemCount = returnBytes.GetInt(start, ref start);//物品数量
                item.storyId = int.Parse(returnBytes.GetString(start, ref start));//故事id号
                var model = GameManager._Instance._ExcelDataManager.GetStoryListItemByID(item.storyId);
                item.storyName = model.name;
                item.authorName = model.username;
                item.authorId = model.userId;
            }

            _Wait.visible = false;
            switch (staus)
            {
                case 0:
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "玩家数据错误");

                    break;
                case 1:
                    // Status 1 (own work) still records the story and hides the copy button, so the
                    // offer is not shown again in this session.
                    _HaveStoryItem.Add(_SelectStory);
                    _Copy.visible = false;
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "无法誊抄自己的作品");

                    break;
                case 2:
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "已经购买过");

                    break;
                case 4:
                    _HaveStoryItem.Add(item);
                    _Copy.visible = false;
                    luaSendItem.Call(itemId, itemCount, "说书人誊抄");
                    // The stored count is what ShowSurePanel(2) shows as t3 in the next copy
                    // confirmation.
                    _ItemCount = itemCount;
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "购买成功");
                    break;
                case 3:
                    luaShowTip.Call((int)LuaToolTipCode.tipDisFadeOut, "消耗不足");

                    break;
            }
        }

        //获取本人已打赏的书目列表
        void GetWeHaveRewardStory()
        {
            // HRewardStory returns the ids of stories this player has rewarded, and
            // GetWeRewardStoyBack records them.
            NetEvent._Instant.SendDataM(GetWeRewardStoyBack, "HRewardStory");
        }

        /// <summary>
        /// Appends each returned story id, filled from its Excel row, to _HavePayRewardItem. It
        /// does not redraw the list, so it affects only whether the reward button is shown later.
        /// </summary>
        void GetWeRewardStoyBack(ProtocolBytes protocolBytes)
        {

            int start = 0;

            ProtocolBytes returnBytes = protocolBytes;
            string protoName = returnBytes.GetString(start, ref start);
            int result = returnBytes.GetInt(start, ref start);
            StoryItems item = new StoryItems();
            if (result > 0)
            {
                for (int i = 0; i < result; i++)
                {
                    item.storyId = int.Parse(returnBytes.GetString(start, ref start));
                    var model = GameManager._Instance._ExcelDataManager.GetStoryListItemByID(item.storyId);
                    item.authorName = model.username;
                    item.storyName = model.name;
                    item.authorId = model.userId;
                    item.rankNum = 0;
                    item.serverId = int.Parse(model.serverid);
                    _HavePayRewardItem.Add(item);
                }
            }
        }
        //获取本人的书库列表
        void GetWeHaveBuyStory()
        {
            // HaveStory returns the ids of stories in the player's library, and GetWeBuyStoyBack
            // records them.
            NetEvent._Instant.SendDataM(GetWeBuyStoyBack, "HaveStory");
        }

        /// <summary>
        /// Appends each owned story to _HaveStoryItem, then points the view at that list and calls
        /// SetList, which also hides the wait indicator.
        /// </summary>
        void GetWeBuyStoyBack(ProtocolBytes protocolBytes)
        {

            int start = 0;

            ProtocolBytes returnBytes = protocolBytes;
            string protoName = returnBytes.GetString(start, ref start);
            int result = returnBytes.GetInt(start, ref start);
            StoryItems item = new StoryItems();
            if (result > 0)
            {
                for (int i = 0; i < result; i++)
                {
                    item.storyId = int.Parse(returnBytes.GetString(start, ref start));
                    var model = GameManager._Instance._ExcelDataManager.GetStoryListItemByID(item.storyId);
                    item.authorName = model.username;
                    item.storyName = model.name;
                    item.authorId = model.userId;
                    item.rankNum = 0;
                    item.serverId = int.Parse(model.serverid);
                    _HaveStoryItem.Add(item);
                }
            }
            _SelectStoryList = _HaveStoryItem;

            SetList();
        }
        #endregion
        #region 音效绑定
        /// <summary>
        /// List clicks get two sounds, a click and an open; every other button gets the click sound
        /// only.
        /// </summary>
        void ClickSound()
        {
            _List.onClickItem.Add(GameHelp.ClickSound);
            _List.onClickItem.Add(GameHelp.OpenSound);
            _Copy.onClick.Add(GameHelp.ClickSound);
            for (int i = 0; i < _Btn.Length; i++)
            {
                _Btn[i].onClick.Add(GameHelp.ClickSound);
            }
            _QuitPanel1.onClick.Add(GameHelp.ClickSound);
            _QuitPanel2.onClick.Add(GameHelp.ClickSound);
            _PayReward.onClick.Add(GameHelp.ClickSound);

            _SurePanelSure.onClick.Add(GameHelp.ClickSound);
            _SurePanelCancel.onClick.Add(GameHelp.ClickSound);
        }
        #endregion

        #region UI 点击
        /// <summary>
        /// Returns to the list pane and module selection and plays the close sound; OnDisable calls
        /// it.
        /// </summary>
        void OnClickQuitPanel()
        {
            _ShowStoryCon.selectedIndex = 0;
            _ShowStageCon.selectedIndex = 0;
            GameHelp.CloseSound();
        }
        //书籍展示面板 文本选择
        void OnClickListItem(EventContext context)
        {
            // In a virtual list the clicked child's index is its slot among visible rows, so it is
            // converted to the data index; after scrolling, child 2 may map to item 12.
            int idx = _List.GetChildIndex((GButton)context.data);
            int convertIdx = _List.ChildIndexToItemIndex(idx);
            ShowStoryContent(convertIdx);
        }

        //确定按钮 0:关闭，1:（说书人模块）花费银两确定进入？，2：惊奇发现中获得（物品，书名）是否誊抄，3自定义打赏数值，4确认打赏（？数值银两）
        void OnClickSurePanelSure()
        {
            int curIndex = _ShowSurePanelCon.selectedIndex;
            ShowSurePanel(0, "");
            switch (curIndex)
            {
                case 1:
                    ToEnterCoinModule();
                    break;
                case 2:
                    ToSureCopy();
                    break;
                case 3:
                    //判定数值正确性
                    try
                    {
                        // Input that is not a number falls to 0, which fails the range check
                        // below. Example: "750" opens confirmation 4, while "abc" or "1500" only
                        // shows the range tip.
                        _PayRewardPrice = int.Parse(_SurePanelPutPrice.text);
                    }
                    catch (System.Exception)
                    {
                        _PayRewardPrice = 0;
                    }
                    if (_PayRewardPrice < 500 || _PayRewardPrice > 1000)
                        luaShowTip.Call((int)LuaToolTipCode.tipAutoFadeOut, "请输入价格区间内的数值");
                    else
                        ShowSurePanel(4, "");
                    break;
                case 4:

                    // Checks the local balance before sending, so no request goes out when _Coin
                    // is below the amount.
                    if (_Coin < _PayRewardPrice)
                    {
                        luaShowTip.Call((int)LuaToolTipCode.tipAutoFadeOut, "银两不足");
                        return;
                    }
                    ToPayReward(_PayRewardPrice);
                    break;
            }
        }
        //取消按钮
        void OnClickSurePanelCancel()
        {
            ShowSurePanel(0, "");
            _StoryStage = 0;
            _ShowStageCon.selectedIndex = _StoryStage;
        }
        //誊抄按键
        void OnClickCopy()
        {
            ShowSurePanel(2, "");
        }
        //进入打赏确认
        void OnClickPayReward()
        {
            ShowSurePanel(4, "");
        }
        //0进入公共书籍，1管理员书库，2说书人模块
        void OnClickEnterModule(EventContext context)
        {
            GObject go = (GObject)context.sender;
            // The stage comes from the button name, so "Btn_2" splits into "Btn" and "2" and gives
            // stage 2. Stage 2 costs _EnterCoin and is confirmed first, while stage 1 loads at
            // once.
            int index = int.Parse(go.name.Split('_')[1]);
            _StoryStage = index;
            if (index == 2)
            {
                ShowSurePanel(1, "");
            }
            else
                DownLoadOrSet(index);
        }
        //退出当前画面
        void OnClickQuitPanel1()
        {

            // Hands control back to the Lua panel named in _ReturnPanel when it is set; otherwise
            // stays in this view on module selection.
            if (_ReturnPanel != "")
            {
                luaShowPanel.Call(_ReturnPanel);
            }
            else
            {
                _ShowStoryCon.selectedIndex = 0;
                _ShowStageCon.selectedIndex = 0;
            }
        }
        //退出当前展示文本
        void OnClickQuitPanel2()
        {
            // Leaves the stage unchanged, so the same list shows again.
            _ShowStoryCon.selectedIndex = 0;
        }

        #endregion

        //下载或设置管理员列表 1管理员，2公共书籍
        void DownLoadOrSet(int index)
        {
            _Wait.visible = true;
            if (index == 1)
            {
                if (_HaveStoryItem.Count == 0)
                {
                    GetWeHaveBuyStory(); GetWeHaveRewardStory();
                }
                else
                {
                    _SelectStoryList = _HaveStoryItem;
                    SetList();
                }
            }
            else if (index == 2)
            {

                if (_StoryDataLsit.Count == 0)//首次获取所有公共书籍
                {
                    if (_HaveStoryItem.Count == 0)
                    {
                        GetWeHaveBuyStory(); GetWeHaveRewardStory();
                    }
                    // The public list request is sent even while the owned and rewarded lists are
                    // still loading.
                    GetStoryUserNameAll();
                }
                else
                {
                    _SelectStoryList = _StoryDataLsit;
                    SetList();
                }
            }

        }
        //设置面板
        void SetList()
        {
            _List.itemRenderer = RenderListItem;
            _List.numItems = _SelectStoryList.Count;
            _ShowStageCon.selectedIndex = _StoryStage;
            _Wait.visible = false;
        }

        /// <summary>
        /// The Hot child shows rankNum, which is 0 for stories from the owned and rewarded replies.
        /// </summary>
        void RenderListItem(int index, GObject obj)
        {
            GButton btn = obj.asButton;
            btn.title = _SelectStoryList[index].storyName;
            btn.GetChild("By").text = _SelectStoryList[index].authorName;
            var objhot = btn.GetChild("Hot");
            var obj1 = _SelectStoryList[index];

            objhot.text = obj1.rankNum.ToString();
        }
        //展示文本故事
        void ShowStoryContent(int index)
        {
            _Wait.visible = true;
            // ReadStory runs to completion, including any download, before the coroutine starts.
            _SelectStory = _SelectStoryList[index];
            string txt = ReadStory(_SelectStory.storyId.ToString());

            StartCoroutine(SetStoryContentInfo(_SelectStory.storyId, _SelectStory.storyName, _SelectStory.authorName, txt));

        }

        IEnumerator SetStoryContentInfo(int storyId, string storyNname, string authorName, string cont)
        {
            // cont is fixed when the coroutine starts, so the wait passes at once for any text,
            // an empty one included.
            yield return new WaitUntil(() => cont != null);
            _BookName.text = storyNname;
            _ByName.text = authorName;
            _Txt.title = cont;
            _ShowStoryCon.selectedIndex = 1;
            // "查无此书" is the text ReadStory returns when neither a local nor a server file exists.
            // In that case, and for an empty text, copy and reward are both hidden.
            if (cont == "查无此书" || cont == "")
            {
                ShowCopy(storyId, true);
                ShowPayReward(storyId, true);
            }
            else
            {
                ShowCopy(storyId, false);
                ShowPayReward(storyId, false);
            }
            _Wait.visible = false;
            // The story id is reported through the Lua CallYuedu function each time a story is
            // shown, missing ones included.
            luaSDKYuedu.Call(storyId);
        }
        //书籍誊抄按钮的展示功能 isNull是否获取到文本，空文本误不能誊抄
        void ShowCopy(int storyId, bool isNull)
        {
            bool isShow = true;
            if (isNull)
            {
                isShow = false;
            }
            else
            {
                if (_HaveStoryItem.Count > 0)
                {
                    for (int i = 0; i < _HaveStoryItem.Count; i++)
                    {
                        if (_HaveStoryItem[i].storyId == storyId)
                        {
                            isShow = false;
                            break;
                        }
                    }
                }
            }
            _Copy.visible = isShow;

        }
        //是否显示打赏按钮
        void ShowPayReward(int storyId, bool isNull)
        {
            bool isShow = true;
            if (isNull)
            {
                isShow = false;
            }
            else
            {
                if (_HavePayRewardItem.Count > 0)
                {
                    for (int i = 0; i < _HavePayRewardItem.Count; i++)
                    {
                        if (_HavePayRewardItem[i].storyId == storyId)
                        {
                            isShow = false;
                            break;
                        }
                    }
                }
            }
            _PayReward.visible = isShow;
        }
        #region 阅读内容强弹窗
        /// <summary>
        /// Sets the shared panel index and fills the t1 to t3 placeholders in the title text;
        /// indexes 0 and 3 only switch the controller.
        /// </summary>
        void ShowSurePanel(int index, string msg)
        {
            _ShowSurePanelCon.selectedIndex = index;//展示面板0:关闭，1:（说书人模块）花费银两确定进入？，2：惊奇发现中获得（物品，书名）是否誊抄，3自定义打赏数值，4确认打赏（？数值银两）
            switch (index)
            {
                case 1:
                    _SurePanelTypeCon.selectedIndex = 1;
                    _SurePanelTxt.SetVar("t1", _EnterCoin.ToString()).SetVar("t2", _Coin.ToString()).FlushVars();
                    break;
                case 2:
                    _SurePanelTypeCon.selectedIndex = 1;
                    _SurePanelTxt.SetVar("t1", _CopyPrice.ToString()).SetVar("t2", _ItemName).SetVar("t3", _ItemCount.ToString()).FlushVars();
                    break;
                case 3:
                    break;
                case 4:
                    _SurePanelTypeCon.selectedIndex = 1;
                    _SurePanelTxt.SetVar("t1", _PayRewardPrice.ToString()).SetVar("t2", _Coin.ToString()).FlushVars();
                    break;
            }


        }
        #endregion

        #region 发送信息
        //确认誊抄
        void ToSureCopy()
        {
            // Uses the ids of the story open in the reading pane, and the wait indicator stays on
            // until CopyStoryBack hides it.
            CopyStory(_SelectStory.authorId, _SelectStory.storyId, _SelectStory.serverId);
            _Wait.visible = true;
        }

        //进入打赏
        void ToPayReward(int rewardPrice)
        {
            // Sends only the open story's ids, and RewardStoryBack hides the wait indicator.
            RewardStory(_SelectStory.storyId, _SelectStory.authorId, _SelectStory.serverId);
            _Wait.visible = true;
        }

        //进入说书人模块
        void ToEnterCoinModule()
        {
            if (_Coin < _EnterCoin)
            {
                luaShowTip.Call((int)LuaToolTipCode.tipAutoFadeOut, "银两不足");
                return;
            }
            DownLoadOrSet(2);
            EnterStory();

        }
        #endregion
        #region 读取文本或下载
        /// <summary>
        /// Prefers the cached local file; otherwise it downloads the server copy to the local path
        /// and reads it, so the next read is local. When neither exists it shows a tip and returns
        /// the not-found marker. Example: "15" looks for 15.txt in both places.
        /// </summary>
        string ReadStory(string fileName)
        {
            string LocalPath = LOCAL_RES_PATH + fileName + ".txt";
            string ServerPath = SERVER_PATH + fileName + ".txt";
            string cont = "";
            Debug.Log("下载地址:" + LocalPath + "服务器:" + ServerPath);
            if (GameHelp.IsFileExist(LocalPath))
            {
                cont = GameHelp.ReadFileTxt(LocalPath);
            }
            else
            {
                if (GameHelp.WebFileExist(ServerPath))
                {
                    GameHelp.HttpDownLoad(ServerPath, LocalPath);
                    cont = GameHelp.ReadFileTxt(LocalPath);
                }
                else
                {
                    luaShowTip.Call((int)LuaToolTipCode.tipAutoFadeOut, "这本书不见了\n试试别的书本");
                    _Wait.visible = false;
                    cont = "查无此书";
                }
            }
            return cont;
        }
        #endregion

    }
}
