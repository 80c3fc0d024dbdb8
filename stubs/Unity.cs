// Stand-in for the Unity engine (UnityEngine, UnityEngine.AddressableAssets, UnityEngine.Networking): objects,
// components with their lifecycle, a fixed-step clock, seedable randomness and the few visual types that the
// plug-in recolours. Only what the plug-in, the game stand-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static implicit operator bool(Object obj)
        {
            return obj is not null && !obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static readonly List<Object> toDestroy = new List<Object>();

        /// <summary>Destroys the object at the end of the frame, as the engine does: until then it is still there.</summary>
        public static void Destroy(Object obj)
        {
            if (obj && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        /// <summary>Ends the frame: destroys what <see cref="Destroy"/> was given.</summary>
        internal static void EndFrame()
        {
            foreach (Object obj in toDestroy.ToArray())
            {
                DestroyImmediate(obj, true);
            }
            toDestroy.Clear();
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    DestroyImmediate(child.gameObject, allowDestroyingAssets);
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    DestroyImmediate(component, allowDestroyingAssets);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                // Only OnDisable runs on a destroyed behaviour in this stub, while Unity also
                // calls OnDestroy after it; behaviours that were never woken, such as those on
                // prefabs, are not in the live list and get no call at all.
                if (component is MonoBehaviour behaviour && MonoBehaviour.live.Remove(behaviour))
                {
                    behaviour.Call("OnDisable");
                }
            }
            obj.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only woken behaviours are searched, so a T that is not a MonoBehaviour, such as
            // Transform or Renderer, gives an empty array here, while Unity's FindObjectsOfType
            // returns every loaded object of that type.
            return MonoBehaviour.live.OfType<T>().Where(obj => obj).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be copied in this stub: any other original throws an
            // InvalidCastException, whereas Unity also copies a component, with its whole object,
            // or an asset such as a Material.
            return (T)(Object)GameObject.Copy((GameObject)(Object)original, false, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            ((GameObject)(Object)copy).transform.position = position;
            ((GameObject)(Object)copy).transform.rotation = rotation;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class GameObject : Object
    {
        /// <summary>An asset (true) or an object in the scene (false); only scene behaviours live.</summary>
        public bool isPrefab;
        internal List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (!isPrefab && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren(typeof(T)).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return components.Where(type.IsInstanceOfType)
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren(type))).ToArray();
        }

        /// <summary>Copies the object, its children and every component field by field, pointing references
        /// inside the copied hierarchy at their copies.</summary>
        internal static GameObject Copy(GameObject original, bool asPrefab, string newName)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(original, asPrefab, map);
            copy.name = newName ?? original.name + "(Clone)";
            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object reference && map.TryGetValue(reference, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            if (!asPrefab)
            {
                foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>())
                {
                    behaviour.Wake();
                }
            }
            return copy;
        }

        private static GameObject CopyHierarchy(GameObject original, bool asPrefab, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { isPrefab = true };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Where(component => component is not Transform))
            {
                Component componentCopy = (Component)component.Copy();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in original.transform.children)
            {
                CopyHierarchy(child.gameObject, asPrefab, map).transform.SetParent(copy.transform);
            }
            copy.isPrefab = asPrefab;
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObject.TryGetComponent(out component);
        }

        /// <summary>A new component of the same type with the values of every field that is not private; lists
        /// and arrays are copied, so the copy shares none with the original.</summary>
        internal virtual Object Copy()
        {
            var copy = (Component)Activator.CreateInstance(GetType(), true);
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                // Private fields stay at their defaults in the copy, unlike Unity's Instantiate,
                // which also copies private fields marked SerializeField.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(field => !field.IsPrivate && !field.IsInitOnly))
                {
                    object value = field.GetValue(this);
                    field.SetValue(copy, value is Array array ? array.Clone() : value is System.Collections.IList list ? Activator.CreateInstance(value.GetType(), list) : value);
                }
            }
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform Find(string childName)
        {
            // Only a direct child with exactly this name is found, while Unity's Find also takes a
            // path such as "a/b" down several levels.
            return children.FirstOrDefault(child => child.name == childName);
        }
    }

    public class Behaviour : Component
    {
    }

    /// <summary>Lives on scene objects only: Awake and OnEnable when added, Start before its first FixedUpdate,
    /// OnDisable when destroyed. The methods are found by name, public or not.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        internal override Object Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        internal void Wake()
        {
            live.Add(this);
            Call("Awake");
            if (this)
            {
                Call("OnEnable");
            }
        }

        internal void Call(string methodName)
        {
            if (!methods.TryGetValue((GetType(), methodName), out MethodInfo method))
            {
                for (Type type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(GetType(), methodName)] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // The behaviour's exception reaches the caller, such as Time.Advance or
                // AddComponent, with its own stack trace, whereas Unity logs an exception thrown
                // from a message method and goes on with the frame.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime;

        /// <summary>Ends the frame, then runs the fixed steps that fit in the given seconds: each live behaviour
        /// gets its Start once, then its FixedUpdate every step, and each step ends a frame.</summary>
        public static void Advance(float seconds)
        {
            Object.EndFrame();
            int steps = (int)Math.Round(seconds / fixedDeltaTime);
            for (int i = 0; i < steps; i++)
            {
                fixedTime += fixedDeltaTime;
                foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray())
                {
                    if (behaviour && !behaviour.started)
                    {
                        behaviour.started = true;
                        behaviour.Call("Start");
                    }
                    if (behaviour)
                    {
                        behaviour.Call("FixedUpdate");
                    }
                }
                Object.EndFrame();
            }
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// Unity's Random.value and float Range include their upper end, while NextDouble stays
        /// below 1, so here neither ever returns its maximum.
        /// </summary>
        public static float value => (float)random.NextDouble();

        public static void InitState(int seed)
        {
            random = new System.Random(seed);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive > minInclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
        }

        public static float Range(float min, float max)
        {
            return min + value * (max - min);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction
    {
        Ignore
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        /// <summary>The stand-in scene has no colliders, so nothing is hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            name = source?.name;
            if (source != null)
            {
                colors = new Dictionary<string, Color>(source.colors);
            }
        }

        public void SetColor(string propertyName, Color color)
        {
            colors[propertyName] = color;
        }

        public Color GetColor(string propertyName)
        {
            return colors.TryGetValue(propertyName, out Color color) ? color : default(Color);
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        private Material ownMaterial;

        /// <summary>This renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (ownMaterial == null)
                {
                    // Unity names a renderer's material copy with " (Instance)" appended, while
                    // here the copy keeps the shared material's name.
                    ownMaterial = new Material(sharedMaterial);
                    sharedMaterial = ownMaterial;
                }
                return ownMaterial;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Color startColor;
        public Color endColor;
        public float widthMultiplier = 1f;
    }

    public class Light : Behaviour
    {
        public Color color;
        public float colorTemperature;
        public bool useColorTemperature;
    }

    public class ParticleSystem : Component
    {
        internal MinMaxCurve startSize;
        internal MinMaxGradient startColor;
        internal bool trailsEnabled;
        internal MinMaxGradient trailColorOverLifetime;

        public MainModule main => new MainModule { system = this };
        public TrailModule trails => new TrailModule { system = this };

        public struct MainModule
        {
            internal ParticleSystem system;

            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct TrailModule
        {
            internal ParticleSystem system;

            public bool enabled { get => system.trailsEnabled; set => system.trailsEnabled = value; }
            public MinMaxGradient colorOverLifetime { get => system.trailColorOverLifetime; set => system.trailColorOverLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = default(Color);
                this.gradient = gradient;
            }
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>The game's assets by address; the game stand-in fills it when it boots.</summary>
    public static class Addressables
    {
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object
        {
            assets.TryGetValue(key, out Object asset);
            return new AsyncOperationHandle<T> { result = asset as T };
        }
    }

    public struct AsyncOperationHandle<T>
    {
        internal T result;

        public T WaitForCompletion()
        {
            return result;
        }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkIdentity : Component
    {
    }

    /// <summary>The stand-in always runs as the host, so the server is active.</summary>
    public static class NetworkServer
    {
        public static bool active = true;

        /// <summary>
        /// Spawn does nothing in this stub, while the real NetworkServer.Spawn creates the object
        /// on connected clients.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
        }

        public static void Destroy(GameObject obj)
        {
            Object.Destroy(obj);
        }
    }
}
