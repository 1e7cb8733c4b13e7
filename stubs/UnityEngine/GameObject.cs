// Stand-in for the Unity engine's GameObject: components, active state, layer, tag and scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> ComponentList = new List<Component>();
        [NonSerialized] internal bool IsAsset;
        [NonSerialized] internal Scene SceneValue;
        private bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }

        private GameObject(string name, bool inWorld)
        {
            this.name = name;
            AttachSilently(new Transform());
            if (inWorld) World.Add(this);
        }

        internal static GameObject CreateDetached(string name) => new GameObject(name, false);

        /// <summary>A primitive as Unity makes it: its unit mesh in a MeshFilter and a MeshRenderer with the default material.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // No collider is added here, while Unity's CreatePrimitive also attaches a collider
            // that fits the primitive.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            return go;
        }

        public Transform transform => (Transform)ComponentList[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws for a tag that is not defined in its tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => transform.root.gameObject.SceneValue;

        public bool CompareTag(string tag) => this.tag == tag;

        internal void SetActiveSilently(bool value) => m_ActiveSelf = value;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            var before = World.ActiveStates(this);
            m_ActiveSelf = value;
            World.ApplyActiveChanges(this, before);
        }

        internal void AttachSilently(Component c)
        {
            c.m_GameObject = this;
            ComponentList.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is RectTransform && !(transform is RectTransform))
            {
                var old = transform;
                c.m_GameObject = this;
                ComponentList[0] = c;
                ((Transform)c).CopyLocalFrom(old);
                ((Transform)c).AttachToParentSilently(old.parent);
                old.AttachToParentSilently(null);
                foreach (Transform child in old) child.AttachToParentSilently((Transform)c);
                return c;
            }
            AttachSilently(c);
            World.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => ComponentList.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => (Component)Walk(this, false).SelectMany(g => g.ComponentList).FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Walk(this, includeInactive).SelectMany(g => g.ComponentList).Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();
        /// <summary>
        /// Walks up without checking active state, while Unity's default overload skips components
        /// on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        private static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.IsAsset) yield break;
            if (!includeInactive && go.IsAsset && !go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Walk(child.gameObject, includeInactive)) yield return g;
        }

        /// <summary>
        /// Matches the whole name only, while Unity also reads a name containing '/' as a path down
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => World.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public void SendMessage(string methodName) => SendMessage(methodName, null);
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in ComponentList.OfType<MonoBehaviour>().ToList()) World.Call(c, methodName, value == null ? null : new[] { value });
        }
    }
}
