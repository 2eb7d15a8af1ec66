using UnityEngine;

/// <summary>
/// A component that holds a line of text for Lua to read.
/// </summary>
public class Textt : MonoBehaviour
{
    public string Text = "";
}
