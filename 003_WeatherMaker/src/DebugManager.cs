/*
 * Gives scripts one globally reachable logger, set on Awake. Each of its three Spine log channels
 * forwards to Debug.LogFormat only when its inspector flag is on and the format string is
 * non-null.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    
    public static DebugManager _Instance;
    public bool _Spine;
    public bool _SpineEnd;
    public bool _SpineEvent;
    void Awake()
    {
        _Instance = this;
    }
    
 
    
    //具体调试方法
    public void DebugSpine()
    {
        
    }
    
    public   void DebugSpine(string format, params object[] args)
    {    
      
        if(format!=null && _Spine)
            Debug.LogFormat(format, args);
    }
    public   void DebugSpineEnd(string format, params object[] args)
    {     
       
        if(format!=null && _SpineEnd)
        Debug.LogFormat(format, args);
    }
    public   void DebugSpineEvent(string format, params object[] args)
    {     
      
        if(format!=null && _SpineEvent)
        Debug.LogFormat(format, args);
    }
}
