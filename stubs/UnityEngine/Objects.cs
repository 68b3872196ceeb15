// A plain stand-in for Unity's engine API (UnityEngine), not Unity itself: objects, components, the
// transform hierarchy and Invoke. Nothing runs by itself here; the host example calls the scripts'
// messages each frame and advances time.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// A destroyed object still converts to true here, since Destroy marks nothing on it; in
        /// Unity a destroyed object converts to false.
        /// </summary>
        public static implicit operator bool(Object exists) => exists != null;

        /// <summary>Takes a GameObject out of the scene, with its pending Invokes.</summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject is handled, it leaves at once, and its children stay in the list.
            // Unity also destroys components and children, and does so at the end of the frame.
            if (obj is GameObject gameObject)
            {
                GameObject.all.Remove(gameObject);
                MonoBehaviour.invokes.RemoveAll(invoke => invoke.script.gameObject == gameObject);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag. Unity also sends OnEnable or OnDisable, and Awake on the first
        /// activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>The first active GameObject of that name.</summary>
        public static GameObject Find(string name) => all.FirstOrDefault(gameObject => gameObject.name == name && gameObject.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    /// <summary>Position and rotation relative to the parent; scale is always 1.</summary>
    public class Transform : Component
    {
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform = value;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 up => rotation * new Vector3(0, 1, 0);

        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;

        /// <summary>Turns about a world axis through a world point.</summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        /// <summary>Turns about an axis of the transform's own.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<(MonoBehaviour script, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();

        public void Invoke(string methodName, float time) => invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke(string methodName) => invokes.RemoveAll(invoke => invoke.script == this && invoke.method == methodName);

        /// <summary>Stand-in only: the host calls this each frame to run the Invokes whose time has come.</summary>
        public static void RunDueInvokes()
        {
            foreach (var invoke in invokes.Where(invoke => invoke.time <= Time.time).ToList())
            {
                invokes.Remove(invoke);
                invoke.script.GetType().GetMethod(invoke.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(invoke.script, null);
            }
        }
    }
}
