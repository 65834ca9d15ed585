// Plain stand-in for the Unity engine: objects, components, behaviours and transforms, with only
// the members that the game's scripts call. Engine.cs runs them frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool bDestroyed;
        private string sName;

        public virtual string name { get { return sName; } set { sName = value; } }

        internal virtual bool IsDead { get { return bDestroyed; } }

        // Copies a prefab with its children and components; the copy is named "Name(Clone)".
        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be copied in this stub: a Component argument throws
            // InvalidCastException, where Unity copies the component's GameObject and returns the
            // copied component.
            return GameObject.Copy((GameObject)original, original.name + "(Clone)");
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            Engine.doomed.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            while (go.transform.parent is not null)
                go = go.transform.parent.gameObject;
            // A child marks its root as kept here, unlike Unity, which applies DontDestroyOnLoad
            // only to root objects.
            go.bKeep = true;
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Engine.Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDead;
            bool bNull = b is null || b.IsDead;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other) { return base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool bKeep;
        internal bool bAsset;

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); } }
        public GameObject gameObject { get { return this; } }

        // A RectTransform among the types replaces the plain Transform, as in Unity.
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            activeSelf = true;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type type in types.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
            Engine.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            // Only the flag changes: unlike Unity, no OnEnable or OnDisable message is sent.
            activeSelf = value;
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only, while Unity also treats a name containing '/' as a path
            // through the hierarchy.
            return Engine.Live().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => !c.bDestroyed);
        }

        public T[] GetComponents<T>() where T : Component
        {
            return components.OfType<T>().Where(c => !c.bDestroyed).ToArray();
        }

        // Looks at the object, then its children.
        public T GetComponentInChildren<T>() where T : Component
        {
            // Inactive children are searched too, unlike Unity's GetComponentInChildren, which by
            // default skips components on inactive objects.
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c is not null);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            // Unlike Unity, no Awake or OnEnable is sent to the new component.
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public void SendMessage(string methodName)
        {
            Deliver(methodName, null, false);
        }

        // A method with no parameter takes a message sent with a value.
        public void SendMessage(string methodName, object value)
        {
            Deliver(methodName, value, true);
        }

        private void Deliver(string methodName, object value, bool withValue)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo[] methods = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == methodName && m.GetParameters().Length <= 1).ToArray();
                MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == (withValue ? 1 : 0)) ?? methods.FirstOrDefault();
                if (method is null)
                    continue;
                received = true;
                Engine.Call(behaviour, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received)
                Console.Error.WriteLine("SendMessage " + methodName + " has no receiver on " + name + "!");
        }

        internal static GameObject Copy(GameObject original, string name)
        {
            GameObject copy = new GameObject(name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.activeSelf = original.activeSelf;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            if (copy.transform is RectTransform rect)
                rect.rect = ((RectTransform)original.transform).rect;
            foreach (Component component in original.components.Where(c => c is not Transform))
                copy.components.Add(component.CopyFor(copy));
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, child.name).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        internal override bool IsDead { get { return bDestroyed || gameObject.bDestroyed; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public void SendMessage(string methodName)
        {
            gameObject.SendMessage(methodName);
        }

        internal Component CopyFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            if (copy is MonoBehaviour behaviour)
                behaviour.bStarted = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool bStarted;

        // The body runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine, null);
        }

        public void StartCoroutine(string methodName)
        {
            StartNamed(methodName, null, false);
        }

        public void StartCoroutine(string methodName, object value)
        {
            StartNamed(methodName, value, true);
        }

        private void StartNamed(string methodName, object value, bool withValue)
        {
            MethodInfo method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length == (withValue ? 1 : 0));
            // A missing method makes First throw InvalidOperationException, while Unity logs an
            // error and starts nothing.
            Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, withValue ? new[] { value } : null), methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, methodName);
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // World position adds the parents' positions; there is no rotation or scale in it.
        public Vector3 position
        {
            get { return parent is null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent is null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        // Finds a child by name or path ("MainGroup/MainText"), inactive ones too.
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part && !c.IsDead);
                if (found is null)
                    return null;
            }
            return found;
        }

        public Transform FindChild(string path)
        {
            return Find(path);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A writable field here; in Unity rect is read-only and computed from the layout.
        /// </summary>
        public Rect rect;
    }
}
