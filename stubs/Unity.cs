// Stand-in for Unity: only what Better Trader and its host call; PlayerPrefs are kept in memory.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour { }

    public class GameObject
    {
        public string name;

        public GameObject(string name) => this.name = name;

        // Creates the component and runs its Awake.
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            // Not attached to this object, unlike Unity; only a private Awake runs.
            T component = new T();
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => m_ints.GetValueOrDefault(key, defaultValue);

        public static void SetInt(string key, int value) => m_ints[key] = value;
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem { }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager { }
}
