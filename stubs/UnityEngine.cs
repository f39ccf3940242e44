// Stand-in for the Unity engine: its types, and frames and keys driven by the host.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        F8,
        F9,
        LeftShift,
        RightShift
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// This stub handles only components: it removes one from the frame loop and calls
        /// OnDestroy at once, and a GameObject passed in is left as it is. Unity delays destruction
        /// to the end of the frame and also destroys whole GameObjects.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.Remove(obj as Component);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 position;

        public Transform parent;

        /// <summary>
        /// In this stub the old parent keeps the child in its list and a null parent throws; Unity
        /// moves the child and treats null as the scene root.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent = parent;
            parent._children.Add(this);
        }

        public Transform Find(string childName)
        {
            foreach (Transform child in _children)
            {
                if (child.gameObject.name == childName)
                    return child;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public readonly Transform transform;
        public bool activeSelf = true;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            _components.Add(component);
            Engine.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in _components)
            {
                if (component is T)
                    return (T)component;
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform._children.Count; i++)
                found = transform._children[i].gameObject.GetComponentInChildren<T>();
            return found;
        }

        /// <summary>
        /// This stub only sets the flag, so Update still runs on an inactive object, which Unity
        /// would skip.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return _pressed.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return _pressed.Contains(key) || Engine.Held.Contains(key);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Engine
    {
        private static readonly List<Component> _live = new List<Component>();
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        public static void Press(KeyCode key)
        {
            Input._pressed.Add(key);
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (Component component in _live.ToArray())
                Call(component, "Update");
            Input._pressed.Clear();
        }

        internal static void Add(Component component)
        {
            _live.Add(component);
            Call(component, "Awake");
        }

        internal static void Remove(Component component)
        {
            if (_live.Remove(component))
                Call(component, "OnDestroy");
        }

        /// <summary>
        /// Only non-public methods are found, unlike Unity, which calls these messages whatever
        /// their access.
        /// </summary>
        private static void Call(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }
}

namespace UnityEngine.UI
{
    public class UnityEvent
    {
        private Action _calls;

        public void AddListener(Action call)
        {
            _calls += call;
        }

        public void Invoke()
        {
            _calls?.Invoke();
        }
    }

    public class UnityEvent<T0>
    {
        private Action<T0> _calls;

        public void AddListener(Action<T0> call)
        {
            _calls += call;
        }

        public void Invoke(T0 arg0)
        {
            _calls?.Invoke(arg0);
        }
    }

    public class Text : Component
    {
        public string text;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Component
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float minValue;
        public float maxValue;
        public bool wholeNumbers;
        private float _value;

        public float value
        {
            get { return _value; }
            // This stub ignores wholeNumbers, so fractional values are kept; Unity rounds them.
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                if (clamped == _value)
                    return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public static class DefaultControls
    {
        public struct Resources
        {
        }

        public static GameObject CreateButton(Resources resources)
        {
            GameObject button = Create<Button>("Button");
            CreateText(resources).transform.SetParent(button.transform, false);
            return button;
        }

        public static GameObject CreateSlider(Resources resources)
        {
            return Create<Slider>("Slider");
        }

        public static GameObject CreateText(Resources resources)
        {
            return Create<Text>("Text");
        }

        private static GameObject Create<T>(string name) where T : Component, new()
        {
            GameObject control = new GameObject(name);
            control.AddComponent<T>();
            return control;
        }
    }
}
