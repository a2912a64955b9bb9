// Stand-in for Zorro.Core's singletons: Singleton<T> is the live component of type T (registered in its
// Awake, else the first one found); SingletonAsset<T> is the one asset of type T, created on first use.
using UnityEngine;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null) instance = Object.FindFirstObjectByType<T>();
                return instance;
            }
        }
        protected virtual void Awake() => instance = (T)this;
    }

    public class SingletonAsset<T> : ScriptableObject where T : SingletonAsset<T>
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null) instance = Resources.FindObjectsOfTypeAll<T>() is { Length: > 0 } a ? a[0] : CreateInstance<T>();
                return instance;
            }
        }
    }
}
