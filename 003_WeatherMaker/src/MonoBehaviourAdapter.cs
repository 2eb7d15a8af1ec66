using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

/// <summary>
/// Lets a hot-fix class derive from MonoBehaviour: the engine runs Adaptor, which hands the
/// lifecycle calls on to the hot-fix instance it carries.
/// </summary>
public class MonoBehaviourAdapter : CrossBindingAdaptor
{
    public class Adaptor : MonoBehaviour
    {
        public ILTypeInstance ILInstance { get; set; }
        public AppDomain AppDomain { get; set; }

        public void Awake()
        {
            // The engine calls Awake before the instance is attached; the AddComponent redirection
            // calls it again once ILInstance is set.
            if (ILInstance != null)
            {
                AppDomain.Invoke(ILInstance.Type.FullName, "Awake", ILInstance);
            }
        }

        public void OnEnable()
        {
            if (ILInstance != null)
            {
                AppDomain.Invoke(ILInstance.Type.FullName, "OnEnable", ILInstance);
            }
        }
    }
}
