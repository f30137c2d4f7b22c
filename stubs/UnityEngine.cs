// A plain stand-in for the Unity engine: only the members that the scripts, the example and the
// tests call. The math is done for real; what only a GPU does (dispatching a compute shader,
// drawing) does nothing here. The host (example/ or a test) plays the engine: it sets Time, feeds
// AudioListener.output and calls the scripts' messages through GameObject.SendMessage.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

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

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }

        public Vector3 normalized { get { return Normalize(this); } }

        public static float Magnitude(Vector3 v)
        {
            return System.MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        }

        public static Vector3 Normalize(Vector3 v)
        {
            float magnitude = Magnitude(v);
            return magnitude > 1E-05f ? v / magnitude : zero;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vector4(float x, float y, float z) : this(x, y, z, 0) { }

        public static float Magnitude(Vector4 v)
        {
            return System.MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color cyan { get { return new Color(0, 1, 1, 1); } }
        public static Color magenta { get { return new Color(1, 0, 1, 1); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        Quaternion(N.Quaternion q) : this(q.X, q.Y, q.Z, q.W) { }

        N.Quaternion numerics { get { return new N.Quaternion(x, y, z, w); } }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>
        /// Angles in degrees, turned about z, then x, then y: the order of roll, pitch and yaw.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            float toRadians = System.MathF.PI / 180f;
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * toRadians, x * toRadians, z * toRadians));
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // CreateWorld points its -z along the direction given, so it gets -forward to turn z
            // onto forward, with x to the right of upwards.
            N.Matrix4x4 world = N.Matrix4x4.CreateWorld(N.Vector3.Zero,
                new N.Vector3(-forward.x, -forward.y, -forward.z), new N.Vector3(upwards.x, upwards.y, upwards.z));
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(world));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.numerics * b.numerics);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            N.Vector3 turned = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), q.numerics);
            return new Vector3(turned.X, turned.Y, turned.Z);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0, 1);
        }

        public static float Min(float a, float b) { return System.MathF.Min(a, b); }
        public static float Max(float a, float b) { return System.MathF.Max(a, b); }
        public static float Sin(float f) { return System.MathF.Sin(f); }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 point;
                do
                    point = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
                while (Vector3.Magnitude(point) > 1);
                return point;
            }
        }
    }

    public class Object
    {
        // Every component added so far, for FindObjectsOfType.
        internal static List<Object> made = new List<Object>();

        public string name;

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return made.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            made.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the named method, public or not, on each MonoBehaviour of this object that has it,
        /// as Unity calls Start, Update, OnRenderObject and OnDestroy.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
            {
                MethodInfo method = component is MonoBehaviour ?
                    component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (method != null)
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.components.OfType<T>().FirstOrDefault();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        /// <summary>
        /// Turns about the object's own axes, in degrees.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public class Light : Behaviour
    {
        public float range;
        public float intensity;
        public Color color;
    }

    public class ReflectionProbe : Behaviour
    {
        public Vector3 center;
    }

    public class ComputeBuffer
    {
        System.Array data;
        bool valid = true;

        public int count;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
        }

        public void SetData(System.Array data)
        {
            this.data = (System.Array)data.Clone();
        }

        public void GetData(System.Array data)
        {
            System.Array.Copy(this.data, data, System.Math.Min(this.data.Length, data.Length));
        }

        public bool IsValid() { return valid; }

        public void Release() { valid = false; }

        public void Dispose() { Release(); }
    }

    /// <summary>
    /// A compiled compute shader with the kernels it is made with. Values and buffers set on it are
    /// kept in values; dispatching does nothing.
    /// </summary>
    public class ComputeShader : Object
    {
        string[] kernels;
        public Dictionary<string, object> values = new Dictionary<string, object>();

        public ComputeShader(params string[] kernels)
        {
            this.kernels = kernels;
        }

        public int FindKernel(string name)
        {
            int index = System.Array.IndexOf(kernels, name);
            if (index < 0)
                throw new System.ArgumentException("Kernel '" + name + "' not found.");
            return index;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { values[name] = buffer; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    /// <summary>
    /// Values and buffers set on a material are kept in values; nothing is drawn.
    /// </summary>
    public class Material : Object
    {
        public Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetBuffer(string name, ComputeBuffer buffer) { values[name] = buffer; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public bool SetPass(int pass) { return true; }
    }

    public enum MeshTopology
    {
        Lines,
        Points
    }

    public static class Graphics
    {
        public static void DrawProcedural(MeshTopology topology, int vertexCount) { }
    }

    public class RenderTexture : Object
    {
        public bool enableRandomWrite;

        public RenderTexture(int width, int height, int depth) { }

        public bool Create() { return true; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }

    public static class Application
    {
        // As in the editor, the project's Assets folder; a host or a test may point it elsewhere.
        public static string dataPath = System.IO.Directory.GetCurrentDirectory() + "/Assets";
    }

    public static class Time
    {
        // Set by the host each frame.
        public static float time;
        public static float deltaTime;
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public class RangeAttribute : System.Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public enum FFTWindow
    {
        Hanning
    }

    public static class AudioListener
    {
        /// <summary>
        /// What is playing, mono at 48000 Hz, written by the host.
        /// </summary>
        public static float[] output = new float[0];

        /// <summary>
        /// Fills samples with the magnitude spectrum of the first 2 * samples.Length samples of
        /// output (silence past its end): a plain DFT, bins spread from 0 Hz to 24000 Hz, scaled so
        /// a sine of amplitude A sums to about A over its bins.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length * 2;
            double[] windowed = new double[System.Math.Min(n, output.Length)];
            for (int t = 0; t < windowed.Length; t++)
                windowed[t] = output[t] * (0.5 - 0.5 * System.Math.Cos(2 * System.Math.PI * t / (n - 1)));

            for (int k = 0; k < samples.Length; k++)
            {
                N.Complex step = N.Complex.FromPolarCoordinates(1, -2 * System.Math.PI * k / n);
                N.Complex phasor = N.Complex.One;
                N.Complex sum = N.Complex.Zero;
                for (int t = 0; t < windowed.Length; t++)
                {
                    sum += windowed[t] * phasor;
                    phasor *= step;
                }
                samples[k] = (float)(sum.Magnitude * 2 / n);
            }
        }
    }
}
