using UnityEngine;

namespace Geoglyph.Framework
{
    /// <summary>
    /// A component whose first instance lasts across scene loads; instances of later levels destroy themselves.
    /// </summary>
    public class PersistentSingleton<T> : MonoBehaviour where T : PersistentSingleton<T>
    {
        private static T _instance;

        /// <summary>
        /// The kept instance; a new GameObject named after T holding one when none exists.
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
                }
                return _instance;
            }
        }

        private void OnEnable()
        {
            if (_instance == null || _instance == this)
            {
                _instance = (T)this;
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
