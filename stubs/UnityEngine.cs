// Stand-in for the Unity engine (UnityEngine), which cannot run here: objects and components, Instantiate and
// Destroy, scenes built by the host, a fixed 1/60 s frame with Awake, Start, Update, Invoke and coroutines, and
// trigger contacts between axis-aligned box colliders. Only what the game, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, Quaternion.identity);
        }

        /// <summary>
        /// The rotation argument is ignored here, whereas Unity applies it to the clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            int first = Engine.objects.Count;
            GameObject clone = Clone(original, null);
            clone.transform.position = position;
            // The clone is always made active, whereas in Unity a clone of an inactive object
            // stays inactive.
            clone.SetActive(true);
            Engine.Wake(Engine.objects.Skip(first));
            return clone;
        }

        // Every component is a new instance with the original's public fields; lists are copied, as Unity copies them.
        static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            foreach (Component component in original.components)
            {
                Component added = copy.Add(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // References are copied as they are, whereas Unity redirects references that
                    // point inside the cloned hierarchy to the matching parts of the clone.
                    object value = field.GetValue(component);
                    field.SetValue(added, value is IList && !(value is Array) ? Activator.CreateInstance(field.FieldType, value) : value);
                }
            }
            copy.transform.SetParent(parent, false);
            foreach (Transform child in original.transform.children)
            {
                Clone(child.gameObject, copy.transform);
            }
            return copy;
        }

        public static void Destroy(Object target)
        {
            Engine.destroying.Add(target);
        }

        /// <summary>
        /// Passing a component throws an InvalidCastException here, whereas Unity applies this to
        /// the component's GameObject.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }

        public static T[] FindObjectsOfType<T>()
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            Add(typeof(Transform));
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. Unity calls OnEnable or OnDisable, and it runs Awake right
        /// away when an object becomes active; this stub waits for the next Wake.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Awake waits for the next frame or Instantiate here, whereas Unity runs it inside
        /// AddComponent when the object is active.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)Add(typeof(T));
        }

        // A public List field starts as an empty list, as Unity's serializer leaves it; a Transform replaces the old one.
        internal Component Add(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.GetValue(component) == null && field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }
            if (component is Transform newTransform)
            {
                components.Remove(transform);
                transform = newTransform;
            }
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Only an exact name matches here, whereas Unity also accepts a path separated by slashes.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!Engine.Send(this, methodName, value))
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it calls no OnEnable or OnDisable as Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }

        /// <summary>
        /// Here the routine keeps running while its object is inactive, whereas Unity stops
        /// coroutines when the object is deactivated.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    // World position is the parent's position plus localPosition; rotation and scale do not pass to children.
    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        public void Translate(Vector3 translation)
        {
            position += translation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    // The host's side: a builder for each scene name, and the frame loop.
    public static class Engine
    {
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroying = new List<Object>();
        internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static string sceneToLoad;
        static List<(MonoBehaviour owner, IEnumerator routine, float time)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        static HashSet<(BoxCollider, BoxCollider)> contacts = new HashSet<(BoxCollider, BoxCollider)>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Wake(objects);
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && Live(b)))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && Live(b)))
            {
                Call(b, "Update");
            }
            foreach (var invoke in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed)
                {
                    Call(invoke.owner, invoke.method);
                }
            }
            foreach (var routine in routines.Where(r => r.time < Time.time).ToList())
            {
                routines.Remove(routine);
                if (!routine.owner.destroyed)
                {
                    Resume(routine.owner, routine.routine);
                }
            }
            // Trigger messages come after Update here, whereas Unity's physics step sends them
            // before Update.
            Touch();
            foreach (Object target in destroying.ToList())
            {
                Remove(target);
            }
            destroying.Clear();
            if (sceneToLoad != null)
            {
                Load();
            }
        }

        static bool Live(MonoBehaviour b)
        {
            return b.enabled && !b.destroyed && b.gameObject.activeInHierarchy;
        }

        internal static void Wake(IEnumerable<GameObject> list)
        {
            foreach (GameObject o in list.ToList())
            {
                foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!b.awoken && !o.destroyed && o.activeInHierarchy)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                    }
                }
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
            }
        }

        internal static bool Send(GameObject target, string name, object value)
        {
            bool found = false;
            foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList())
            {
                found |= Call(b, name, value);
            }
            return found;
        }

        // Calls a method by name, private ones too; a string argument is converted to the parameter's type.
        static bool Call(MonoBehaviour b, string name, object value = null)
        {
            if (!methods.TryGetValue((b.GetType(), name), out MethodInfo method))
            {
                methods[(b.GetType(), name)] = method = b.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            if (method == null)
            {
                return false;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = parameters.Length == 0 ? null
                : new[] { value is string text && parameters[0].ParameterType != typeof(string) ? Convert.ChangeType(text, parameters[0].ParameterType) : value };
            method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
            return true;
        }

        // Pairs of enabled colliders, one with a Rigidbody, get OnTriggerEnter when they start to overlap and OnTriggerExit when they stop.
        static void Touch()
        {
            // There is no isTrigger here, so every overlap counts as a trigger, whereas Unity
            // sends trigger messages only when one collider is a trigger.
            List<BoxCollider> live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<BoxCollider>().Where(c => c.enabled).ToList();
            bool[] bodies = live.Select(c => c.GetComponent<Rigidbody>() != null).ToArray();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    if ((bodies[i] || bodies[j]) && live[i].Overlaps(live[j]))
                    {
                        now.Add((live[i], live[j]));
                        if (!contacts.Contains((live[i], live[j])))
                        {
                            Send(live[i].gameObject, "OnTriggerEnter", live[j]);
                            Send(live[j].gameObject, "OnTriggerEnter", live[i]);
                        }
                    }
                }
            }
            foreach ((BoxCollider a, BoxCollider b) in contacts.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToList())
            {
                Send(a.gameObject, "OnTriggerExit", b);
                Send(b.gameObject, "OnTriggerExit", a);
            }
            contacts = now;
        }

        static void Remove(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            target.destroyed = true;
            if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject o = (GameObject)target;
            o.components.ForEach(c => c.destroyed = true);
            foreach (Transform child in o.transform.children.ToList())
            {
                Remove(child.gameObject);
            }
            o.transform.SetParent(null);
            objects.Remove(o);
        }

        // Every object not kept by DontDestroyOnLoad goes; the builder makes the new scene; Awake runs in creation order.
        static void Load()
        {
            string scene = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject o in objects.Where(o => o.transform.parent == null && !o.kept).ToList())
            {
                Remove(o);
            }
            scenes[scene]();
            Wake(objects);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    // Its size is in world units and axis-aligned, around the object's position.
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// There is no center offset and no scale here, whereas Unity's BoxCollider has both.
        /// </summary>
        internal bool Overlaps(BoxCollider other)
        {
            Vector3 d = transform.position - other.transform.position;
            return Math.Abs(d.x) * 2 < size.x + other.size.x && Math.Abs(d.y) * 2 < size.y + other.size.y && Math.Abs(d.z) * 2 < size.z + other.size.z;
        }
    }

    public class Rigidbody : Component
    {
    }

    public class Renderer : Component
    {
        public Material material { get; } = new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material
    {
        public Vector2 mainTextureScale;
    }

    public class Animator : Behaviour
    {
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public List<string> triggers;

        /// <summary>
        /// Names go into the list unchecked against parameters, whereas Unity warns about a
        /// parameter that does not exist.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }

    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;

        /// <summary>
        /// This body is empty, so no sound plays.
        /// </summary>
        public void Play()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public class Sprite : Object
    {
    }
}
