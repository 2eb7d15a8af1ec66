/*
 * Carries a message key and an argument array, both settable only by the constructor.
 */
using UnityEngine;
using XLua;

    [Hotfix]
    public class Msg
    {
        public string Key { get; private set; }
        public object[] Value { get; private set; }

        public Msg(string key, object[] value)
        {
            Key = key;
            Value = value;
        }
    }
