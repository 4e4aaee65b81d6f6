/*
 * Stand-in for the game engine (UnityEngine), which does not run here: objects, game objects,
 * components and transforms, with only the members that src/ calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool (Object o) => !ReferenceEquals (o, null) && !o.destroyed;
        public static bool operator == (Object a, Object b) => a ? ReferenceEquals (a, b) : !b;
        public static bool operator != (Object a, Object b) => !(a == b);
        public override bool Equals (object o) => base.Equals (o);
        public override int GetHashCode () => base.GetHashCode ();
        /// <summary>
        /// Gives the bare name in this stub, unlike Unity, which adds the type in brackets.
        /// </summary>
        public override string ToString () => name;

        public static void Destroy (Object obj) => Engine.destroying.Add (obj);

        public static T Instantiate<T> (T original) where T : Object => Engine.Instantiate (original, null, null, null);

        public static T Instantiate<T> (T original, Transform parent) where T : Object => Engine.Instantiate (original, parent, null, null);

        public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
            Engine.Instantiate (original, parent, position, rotation);
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T> () where T : ScriptableObject, new () => (T) Engine.Created (new T ());
    }

    public sealed class GameObject : Object {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true, inScene;
        internal readonly List<Component> components = new List<Component> ();

        public Transform transform { get; }

        public GameObject (string name = "New Game Object") : this (name, true) { }

        internal GameObject (string name, bool inScene) {
            this.name = name;
            transform = new Transform { go = this };
            if (this.inScene = inScene) {
                Engine.objects.Add (this);
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive (bool value) {
            var before = Engine.Live (this).ToList ();
            active = value;
            var after = Engine.Live (this).ToList ();
            foreach (var b in after.Except (before)) {
                Engine.Enable (b);
            }
            foreach (var b in before.Except (after)) {
                Engine.Call (b, "OnDisable");
            }
        }

        public T AddComponent<T> () where T : Component => (T) Engine.Add (this, typeof (T));

        public T GetComponent<T> () => components.Where (c => c).OfType<T> ().FirstOrDefault ();

        public T[] GetComponentsInChildren<T> () =>
            Engine.Tree (this).Where (g => g.activeInHierarchy).SelectMany (g => g.components.Where (c => c).OfType<T> ()).ToArray ();

        /// <summary>
        /// The name is compared whole in this stub, unlike Unity, which also accepts a
        /// slash-separated path through the hierarchy.
        /// </summary>
        public static GameObject Find (string name) => Engine.objects.FirstOrDefault (o => o.name == name && o.activeInHierarchy);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag (string tag) => Engine.objects.FirstOrDefault (o => o.tag == tag && o.activeInHierarchy);
    }

    public class Component : Object {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;

        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T> () => go.GetComponent<T> ();

        public T[] GetComponentsInChildren<T> () => go.GetComponentsInChildren<T> ();
    }

    public class Behaviour : Component {
        [SerializeField]
        bool m_Enabled = true;

        /// <summary>
        /// The setter only stores the flag here, unlike Unity, which calls OnEnable or OnDisable
        /// when the value changes.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        public Coroutine StartCoroutine (IEnumerator routine) {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.Advance (coroutine);
            return coroutine;
        }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeTime;
        internal int frame;
    }

    public class WaitForSeconds {
        internal readonly float seconds;

        public WaitForSeconds (float seconds) => this.seconds = seconds;
    }

    /// <summary>Local position and rotation under a parent; no scale.</summary>
    public class Transform : Component {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform> ();

        public Transform parent => parentTransform;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position {
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse (parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse (parent.rotation) * value : value;
        }

        public void SetParent (Transform parent) {
            var (p, r) = (position, rotation);
            Attach (parent);
            (position, rotation) = (p, r);
        }

        internal void Attach (Transform parent) {
            parentTransform?.children.Remove (this);
            parentTransform = parent;
            parent?.children.Add (this);
        }

        /// <summary>
        /// Only a direct child's exact name matches here, unlike Unity, which also follows
        /// slash-separated paths.
        /// </summary>
        public Transform Find (string name) => children.FirstOrDefault (c => c.name == name);
    }
}
