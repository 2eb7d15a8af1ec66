/*
 * Holds at most one value at a time for handing data from one place to another. Set empties the
 * table before it stores the new value, and Get empties it after reading, whether or not the key
 * matched. A value can therefore be read only once.
 */
using System.Collections;

public class Cookie
{
    protected static Hashtable _HashTable = new Hashtable();

    /// <summary>
    /// 设置该定键的值
    /// </summary>
    /// <param name="key"></param>
    public static void Set( string key, object value )
    {
        _HashTable.Clear();
        _HashTable[key] = value;
    }

    /// <summary>
    /// 获取该键的数值
    /// </summary>
    /// <returns>The get.</returns>
    /// <param name="key">Key.</param>
    public static object Get( string key )
    {
        try {
            if (_HashTable.ContainsKey(key)) {
                return _HashTable[key];
            }
            return null;
        } finally {
            // This runs after the return value is taken, so a Get with the wrong key still
            // discards the stored entry.
            _HashTable.Clear();
        }

    }

}
