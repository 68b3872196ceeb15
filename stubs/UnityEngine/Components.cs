// A plain stand-in for Unity's engine API (UnityEngine), not Unity itself: the components the game's
// scripts call. No physics, animation, rendering or sound runs here: the host example moves the
// bodies, and the devices print one line of what they would show or play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        VelocityChange
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public float maxAngularVelocity = 7;

        public void AddForce(Vector3 force, ForceMode mode) => velocity = velocity + force;

        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity = angularVelocity + torque;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }

    public class CapsuleCollider : Collider { }

    /// <summary>Keeps its parameters and the state last played; animates nothing.</summary>
    public class Animator : Behaviour
    {
        /// <summary>Stand-in only: the state last played.</summary>
        public string playedState = "";
        /// <summary>Stand-in only: the bool parameters.</summary>
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        public void Play(string stateName) => playedState = stateName;

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetInteger(string name, int value) => integers[name] = value;
    }

    public class ParticleSystem : Component
    {
        public void Play() => Console.WriteLine(gameObject.name + " plays at " + transform.position);

        public void Clear() { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine(gameObject.name + " plays " + clip.name + " at volume " + volumeScale.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>Set by the host each frame.</summary>
    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}
