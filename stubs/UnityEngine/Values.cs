// Stand-in for Unity's value types and helpers (UnityEngine): Vector3, Color, AnimationCurve, Mathf, Random, Debug,
// Application (the log, and Quit, which raises quitting once).
using System;
using System.Linq;

namespace UnityEngine
{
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

        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this / magnitude : this;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Angle(Vector3 from, Vector3 to)
        {
            var length = from.magnitude * to.magnitude;
            if (length == 0) return 0;
            var cos = (from.x * to.x + from.y * to.y + from.z * to.z) / length;
            return MathF.Acos(Math.Clamp(cos, -1f, 1f)) * 180f / MathF.PI;
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>
        /// Colors compare exactly here, whereas Unity's Color equality allows a tiny tolerance.
        /// </summary>
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Values between keys are interpolated linearly here, whereas Unity's curve follows each
        /// key's tangents, which are zero for Keyframe(time, value), so results between keys
        /// differ.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                var t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
            }
            return keys.Last().value;
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) => _random = new System.Random(seed);
        /// <summary>
        /// This never returns max here, whereas Unity's float Range includes both ends.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
        public static int Range(int min, int max) => _random.Next(min, max);
    }

    public enum LogType
    {
        Error,
        Log
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static void Quit()
        {
            var handlers = quitting;
            quitting = null;
            handlers?.Invoke();
        }

        internal static void Send(object message, LogType type) => logMessageReceived?.Invoke(message?.ToString(), string.Empty, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Send(message, LogType.Log);
        public static void LogError(object message) => Application.Send(message, LogType.Error);
    }

    public class Camera : Behaviour
    {
        private const float PIXELS_PER_UNIT = 100f;

        public static Camera main => FindObjectOfType<Camera>();

        /// <summary>
        /// Points map here as their offset from the camera times 100, with no projection or screen
        /// size, unlike Unity, which projects through the camera into pixel coordinates.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return (position - transform.position) * PIXELS_PER_UNIT;
        }
    }

    public class Animator : Behaviour
    {
        public readonly System.Collections.Generic.List<string> Triggers = new System.Collections.Generic.List<string>();

        public void SetTrigger(string name) => Triggers.Add(name);
    }
}
