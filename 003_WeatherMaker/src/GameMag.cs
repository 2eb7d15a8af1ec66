/*
 * Exposes the last GameMag to run Awake through a static field.
 */
using UnityEngine;

public class GameMag : MonoBehaviour
{
    public static GameMag _Inst;
    void Awake()
    {
        _Inst = this;
    }
   
}
