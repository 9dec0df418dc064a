// Stand-in for the Unity engine (UnityEngine): objects, components, the hierarchy and the frame step
// that the host drives. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.Loaded.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Loaded = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Loaded.Add(this);
            // Each new object gets a RectTransform here, whereas Unity gives a new GameObject a
            // plain Transform.
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name)
        {
            return Loaded.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var require in type.GetCustomAttributes<RequireComponent>())
            {
                if (!Components.Any(require.Type.IsInstanceOfType)) AddComponent(require.Type);
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            if (activeInHierarchy) component.Wake();
            return component;
        }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var wasActive = activeInHierarchy;
            _active = value;
            // Deactivating sends nothing here, unlike Unity, which calls OnDisable on the object's
            // enabled behaviours.
            if (!wasActive && activeInHierarchy) Wake();
        }

        private void Wake()
        {
            foreach (var component in Components.ToArray()) component.Wake();
            foreach (var child in transform.Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy) child.gameObject.Wake();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual void Wake()
        {
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it sends no OnEnable or OnDisable, unlike
        /// Unity's enabled property.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool _awake;
        internal bool Started;

        internal override void Wake()
        {
            if (!_awake)
            {
                _awake = true;
                Send("Awake");
            }
            // OnEnable is sent here even when enabled is false, whereas Unity calls it only for
            // enabled behaviours.
            Send("OnEnable");
        }

        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                method.Invoke(this, null);
                return;
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Transform parent { get; private set; }

        public void SetParent(Transform value)
        {
            parent?.Children.Remove(this);
            parent = value;
            value?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public struct Rect
    {
        public float width;
        public float height;

        /// <summary>
        /// The x and y values are dropped here, unlike Unity's Rect, which keeps them as its
        /// position.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
        }
    }

    // The host's frame: advances Time and sends Start, Update and LateUpdate to the active behaviours.
    public static class PlayerLoop
    {
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (var behaviour in Active())
            {
                if (behaviour.Started || !behaviour.isActiveAndEnabled) continue;
                behaviour.Started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in Active()) behaviour.Send("Update");
            foreach (var behaviour in Active()) behaviour.Send("LateUpdate");
        }

        private static IEnumerable<MonoBehaviour> Active()
        {
            return GameObject.Loaded.ToArray().SelectMany(g => g.Components).OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled);
        }
    }

    public class Sprite : Object
    {
        private Sprite()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type Type;

        public RequireComponent(Type type)
        {
            Type = type;
        }
    }
}
