/*
 * Holds a sprite renderer plus ID, movement, four direction integers and extra string parameters,
 * with no behaviour.
 */
using UnityEngine;

public class BaseManager : MonoBehaviour
{
    public SpriteRenderer _SpriteR;

    public int _ID = 0;
    public bool _CanMove = false;
    public int _MoveID = 0;
    public int _Up = 0;
    public int _Down = 0;
    public int _Left = 0;
    public int _Right = 0;
    public string[] _OtherPara = new string[] { };
}
