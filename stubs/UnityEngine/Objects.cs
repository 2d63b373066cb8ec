// Stand-in for the game engine's scripting API (UnityEngine), which can't be had here: the objects,
// components and behaviours that the game's scripts use, run by EngineLoop in place of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object compares equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object o) { return ReferenceEquals(this, o); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj) { EngineLoop.Destroy(obj); }

        public static void DontDestroyOnLoad(Object obj) { ((obj as Component)?.gameObject ?? (GameObject)obj).keepOnLoad = true; }

        public static T Instantiate<T>(T original) where T : Object { return EngineLoop.Clone(original); }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true, keepOnLoad;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
            EngineLoop.Refresh(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => !c.destroyed);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            EngineLoop.Refresh(this);
            return c;
        }

        /// <summary>
        /// Any tag string is accepted and no match gives null, unlike Unity, which throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineLoop.objects.FirstOrDefault(o => o.tag == tag && !o.destroyed && o.activeInHierarchy);
        }

        /// <summary>Calls the named method, public or not, on every behaviour of an active object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A method that no component has is skipped in silence, unlike Unity, whose default
            // SendMessage logs an error when nothing receives it.
            if (activeInHierarchy)
            {
                foreach (Component c in components.ToList())
                {
                    EngineLoop.Call(c, methodName, value);
                }
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }

        public void SendMessage(string methodName, object value = null) { owner.SendMessage(methodName, value); }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;
        [NonSerialized] Transform parentValue;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentValue; }
            set
            {
                // localPosition is kept as it is, so the world position moves with the new parent,
                // unlike Unity's parent setter, which keeps the world position.
                parentValue?.children.Remove(this);
                parentValue = value;
                value?.children.Add(this);
                EngineLoop.Refresh(gameObject);
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void SetSiblingIndex(int index)
        {
            parentValue.children.Remove(this);
            parentValue.children.Insert(index, this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                enabledValue = value;
                if (owner != null)
                {
                    EngineLoop.Refresh(owner);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started, enableSent;

        public void StartCoroutine(IEnumerator routine) { EngineLoop.StartCoroutine(this, routine); }

        public void Invoke(string methodName, float time) { EngineLoop.invokes.Add(new EngineLoop.Invocation(this, methodName, Time.time + time)); }

        public bool IsInvoking(string methodName) { return EngineLoop.invokes.Any(i => i.owner == this && i.method == methodName); }

        public static void print(object message) { Debug.Log(message); }

        public Animation animation { get { return GetComponent<Animation>(); } }
    }

    /// <summary>Plays named clips; nothing is drawn here, so it only keeps the clip last played.</summary>
    public class Animation : Behaviour
    {
        public string playing;

        public void Play(string animation) { playing = animation; }
    }

    public class AudioClip : Object
    {
    }

    public class AnimationCurve
    {
    }
}
