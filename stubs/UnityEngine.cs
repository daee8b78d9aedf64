// A plain stand-in for the Unity engine, not the engine: only the members that src/, the example
// host and the tests call. Engine is the host's side of it and not part of Unity: the frame loop,
// the scenes that LoadScene builds, and the flag that Application.Quit sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine {
    public static class Engine {
        public static bool quit;
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static float time;
        internal static string load;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> starting = new List<MonoBehaviour>();
        static List<(Object owner, IEnumerator routine, float wake)> routines = new List<(Object, IEnumerator, float)>();

        /// <summary>
        /// Runs a coroutine up to its next yield, and keeps it for a later frame while its owner lives.
        /// </summary>
        internal static void run(Object owner, IEnumerator routine) {
            if (owner != null && routine.MoveNext()) {
                routines.Add((owner, routine, time + (routine.Current is WaitForSeconds w ? w.seconds : 0)));
            }
        }

        /// <summary>
        /// One frame: pending Starts, then the coroutines that are due, then the scene that
        /// LoadScene asked for, built after every object of the old one is gone.
        /// </summary>
        public static void frame(float seconds) {
            time += seconds;
            foreach (MonoBehaviour b in starting.ToArray()) {
                starting.Remove(b);
                if (b != null) {
                    send(b, "Start");
                }
            }
            var due = routines.Where(r => r.wake < time).ToList();
            routines.RemoveAll(due.Contains);
            foreach (var r in due) {
                run(r.owner, r.routine);
            }
            while (load != null) {
                string name = load;
                load = null;
                foreach (GameObject o in objects.ToArray()) {
                    Object.Destroy(o);
                }
                scenes[name]();
            }
        }

        internal static void send(Component c, string method) {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
        }
    }

    public class Object {
        public string name;
        bool destroyed;

        /// <summary>
        /// As in the engine, a destroyed or unloaded object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// In this stub, Destroy takes effect at once, detaching the object and marking its
        /// children and components. In Unity, destruction waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o) {
            if (o is GameObject g) {
                foreach (Transform t in g.transform.children.ToArray()) {
                    Destroy(t.gameObject);
                }
                g.transform.parent = null;
                Engine.objects.Remove(g);
                g.components.ForEach(c => c.destroyed = true);
            }
            o.destroyed = true;
        }

        /// <summary>
        /// The rotation argument is ignored and the copy keeps its original name; Unity applies the
        /// rotation and appends "(Clone)" to the name.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = original.copy(null);
            copy.transform.position = position;
            return copy;
        }

        public static T FindObjectOfType<T>() => Engine.objects.SelectMany(o => o.GetComponents<T>()).FirstOrDefault();
    }

    public class GameObject : Object {
        public string tag;
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            transform = add(new Transform());
            Engine.objects.Add(this);
        }

        T add<T>(T c) where T : Component {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) {
                Engine.send(b, "Awake");
                Engine.starting.Add(b);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component, new() => add(new T());
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() => GetComponents<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// A missing method is skipped silently in this stub. Unity's SendMessage logs an error
        /// when no component receives the message.
        /// </summary>
        public void SendMessage(string method) {
            foreach (Component c in components.ToArray()) {
                Engine.send(c, method);
            }
        }

        /// <summary>
        /// Copies this object and all below it, each component with its field values.
        /// </summary>
        internal GameObject copy(Transform parent) {
            GameObject g = new GameObject(name) { tag = tag };
            g.transform.parent = parent;
            g.transform.localPosition = transform.localPosition;
            g.transform.localScale = transform.localScale;
            g.transform.angle = transform.angle;
            foreach (Component c in components.Where(c => !(c is Transform))) {
                g.add((Component)c.clone());
            }
            foreach (Transform t in transform.children) {
                t.gameObject.copy(g.transform);
            }
            return g;
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal object clone() => MemberwiseClone();
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        public void StartCoroutine(IEnumerator routine) => Engine.run(this, routine);
    }

    public class WaitForSeconds {
        public float seconds;
        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Position, z rotation and scale, each local to the parent.
    /// </summary>
    public class Transform : Component {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        internal float angle;
        internal List<Transform> children = new List<Transform>();
        Transform up;

        public Transform parent {
            get => up;
            set {
                up?.children.Remove(this);
                up = value;
                up?.children.Add(this);
            }
        }

        public Vector3 position {
            get => up == null ? localPosition : up.world(localPosition);
            set => localPosition = up == null ? value : up.local(value);
        }

        /// <summary>
        /// Only the z angle is kept in this stub, so turns about x and y are lost, unlike Unity's
        /// full 3D rotation.
        /// </summary>
        public void Rotate(Vector3 euler) => angle += euler.z;

        Vector3 world(Vector3 p) {
            Vector3 q = localPosition + turn(new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z), angle);
            return up == null ? q : up.world(q);
        }

        Vector3 local(Vector3 p) {
            Vector3 q = turn((up == null ? p : up.local(p)) - localPosition, -angle);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        static Vector3 turn(Vector3 p, float degrees) {
            double a = degrees * Math.PI / 180;
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Vector3(p.x * c - p.y * s, p.x * s + p.y * c, p.z);
        }
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new Vector3(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator /(Vector3 a, float k) => new Vector3(a.x / k, a.y / k, a.z / k);

        /// <summary>
        /// As in the engine, near-equality.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) {
            Vector3 d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
        }
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    }

    public struct Quaternion {
        public static Quaternion identity;
    }

    public static class Mathf {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random {
        static System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class Sprite : Object {
    }

    public class AudioClip : Object {
    }

    public class SpriteRenderer : Component {
        public Sprite sprite;
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        /// <summary>
        /// The clip that played last, for the view.
        /// </summary>
        public AudioClip played;
        /// <summary>
        /// In this stub, Play only records the clip and no sound is heard, whereas Unity plays the
        /// clip.
        /// </summary>
        public void Play() => played = clip;
    }

    public static class AudioListener {
        public static float volume = 1;
    }

    public static class Application {
        /// <summary>
        /// Here Quit only sets Engine.quit, which the host's loop checks; Unity closes the player.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    /// <summary>
    /// Kept in the file "playerprefs" in the working folder, a key and its value on each line.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, string> saved;
        /// <summary>
        /// All values are stored as text here, so GetString reads an int key and GetInt parses a
        /// string key. Unity keeps the types apart and returns the default instead. Every set also
        /// writes the file at once.
        /// </summary>
        static Dictionary<string, string> all => saved ??= File.Exists("playerprefs") ? File.ReadAllLines("playerprefs").Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        public static int GetInt(string key, int value) => all.TryGetValue(key, out string s) ? int.Parse(s) : value;
        public static string GetString(string key, string value) => all.TryGetValue(key, out string s) ? s : value;
        public static void SetInt(string key, int value) => SetString(key, value + "");

        public static void SetString(string key, string value) {
            all[key] = value;
            File.WriteAllLines("playerprefs", all.Select(p => p.Key + "\t" + p.Value));
        }

        public static void DeleteAll() {
            all.Clear();
            File.Delete("playerprefs");
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text;
    }

    public class Image : Component {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager {
        public static void LoadScene(string name) => Engine.load = name;
    }
}
