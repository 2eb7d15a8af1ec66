/*
 * Gives each T one instance, created on first use and shared by every caller. The getter locks on
 * every access, so threads racing on first use still get the same object.
 */
namespace MELNOTIX
{
    /// <summary>
    /// One shared instance per type, made on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;
        private static readonly object _lock = new object();

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                    }
                    return _instance;
                }
            }
        }
    }
}
