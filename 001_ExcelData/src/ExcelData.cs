/*
 * Two serializable plain data classes: one holds a record's fields, the other maps integer keys to
 * those records.
 */
using System;
using System.Collections.Generic;

namespace ExcelData
{
    [Serializable]
    public class StoryListItem
    {
        public int id;
        public string userId;
        public string username;
        public string serverid;
        public string name;
        public int read;
    }

    [Serializable]
    public class StoryList
    {
        /// <summary>
        /// Starts empty, never null; Add with an existing key throws, while the indexer replaces
        /// that entry.
        /// </summary>
        public Dictionary<int, StoryListItem> Dict = new Dictionary<int, StoryListItem>();
    }
}
