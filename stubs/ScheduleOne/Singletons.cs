// Stand-in for the game (Schedule I, Il2Cpp build), which can't be had here: its singleton bases.
// Each instance takes the static slot when the host adds it to an object.
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }
        protected Singleton() { Instance = (T)this; }
    }

    public abstract class PersistentSingleton<T> : Singleton<T> where T : PersistentSingleton<T> { }

    public abstract class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        public static T Instance { get; private set; }
        protected PlayerSingleton() { Instance = (T)this; }
    }

    public abstract class NetworkSingleton<T> : MonoBehaviour where T : NetworkSingleton<T>
    {
        public static T Instance { get; private set; }
        protected NetworkSingleton() { Instance = (T)this; }
    }
}
