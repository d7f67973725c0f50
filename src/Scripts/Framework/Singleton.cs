using UnityEngine;

namespace Geoglyph.Framework
{
    /// <summary>
    /// A component of which one instance exists for the whole run; the scene's one lasts across scene loads, and one is made on first use when the scene holds none.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        /// <summary>
        /// The existing instance, or a new GameObject named after T holding one; kept across scene loads.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        private void OnEnable()
        {
            if (_instance == null || _instance == this)
            {
                _instance = this as T;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                enabled = false;
                Destroy(gameObject);
            }
        }
    }
}
