/*
 * Loads the StoryList config table by deserializing a .bytes file with BinaryFormatter, then
 * serves rows by id from its Dict. LoadAll must run before any lookup, because p_StoryList starts
 * null. On Android the file is read from persistentDataPath; elsewhere it is read from
 * Resources/BinConfigData under the data path.
 */
using ExcelData;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class ExcelDataManager
{
    public StoryList p_StoryList;


    public StoryListItem GetStoryListItemByID(int id)
    {
        StoryListItem itemPerfect = null;
        // An unknown id logs an error and returns null.
        p_StoryList.Dict.TryGetValue(id, out itemPerfect);
        if (itemPerfect == null)
        {
            UnityEngine.Debug.LogError("can't find the id " + id + " in StoryList");
        }
        return itemPerfect;
    }

    public List<StoryListItem> GetStoryListItemAll()
    {
        return p_StoryList.Dict.Values.ToList();
    }


    public void LoadAll()
    {
        // The as cast yields null if the file holds a different type.
        p_StoryList = Load("StoryList") as StoryList;
    }


    private object Load(string name)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        string urlPath = "";

        if (Root._IsAndroid)
        {
            urlPath = UnityEngine.Application.persistentDataPath + "/" + name + ".bytes";
        }
        else
        {
            urlPath = UnityEngine.Application.dataPath + "/Resources/BinConfigData/" + name + ".bytes";
        }

        // Reads the whole file into memory first; a missing file throws before deserializing.
        Stream fs = new MemoryStream(File.ReadAllBytes(urlPath));
        object o = formatter.Deserialize(fs);
        fs.Close();
        return o;
    }
}
