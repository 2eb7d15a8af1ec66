/*
 * Holds a number and a string, ordered by the number alone through IComparable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace HotFix_Project
{
public class C : System.IComparable<C>
{
    public int n;
    public string s;
    /// <summary>
    /// The string s plays no part, so two instances with equal n compare as 0.
    /// </summary>
    public int CompareTo(C other)
    {
        if (this.n > other.n)
            return 1;
        else if (this.n == other.n)
            return 0;
        else
            return -1;
    }
}
}
