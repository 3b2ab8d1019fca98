// A plain stand-in for the Unity engine, not Unity's code: the player loop and the calls a host makes to
// drive it (load a scene, step a frame with its input, report a contact, make a prefab, set a field).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<(GameObject target, double at)> destroys = new List<(GameObject, double)>();

    public static void LoadScene()
    {
        objects.Clear();
        coroutines.Clear();
        destroys.Clear();
        Input.held = Input.before = new Dictionary<string, float>();
        Time.now = 0;
        Time.timeScale = 1;
        Application.hasQuit = false;
    }

    // One frame: Awake, Start, Update, coroutines, then the frame's destroys.
    public static void Step(float seconds, Dictionary<string, float> held)
    {
        Input.before = Input.held;
        Input.held = held;
        Time.deltaTime = seconds * Time.timeScale;
        Time.now += Time.deltaTime;
        Awake(objects);
        List<MonoBehaviour> fresh;
        while ((fresh = Scripts(objects).Where(b => !b.started).ToList()).Count > 0)
        {
            fresh.ForEach(b => b.started = true);
            fresh.ForEach(b => Send(b, "Start"));
        }
        // Unlike Unity, this stub never sends FixedUpdate or LateUpdate.
        Scripts(objects).Where(b => b.started).ToList().ForEach(b => Send(b, "Update"));
        coroutines.RemoveAll(c => c.owner.destroyed);
        foreach (Coroutine coroutine in coroutines.Where(c => Time.now >= c.resumeAt).ToList())
        {
            if (!coroutine.Next())
            {
                coroutines.Remove(coroutine);
            }
        }
        foreach (var destroy in destroys.Where(d => d.at <= Time.now).ToList())
        {
            destroys.Remove(destroy);
            Destroy(destroy.target);
        }
    }

    // Two objects' colliders start (enter) or stop touching: every script on each hears of the other.
    public static void Contact(GameObject a, GameObject b, bool enter)
    {
        Collider2D first = a.GetComponent<Collider2D>();
        Collider2D second = b.GetComponent<Collider2D>();
        // Unity sends trigger messages only when a collider is a trigger and a Rigidbody2D is
        // involved; this stub needs just two enabled colliders.
        if (first != null && second != null && first.enabled && second.enabled)
        {
            string message = enter ? "OnTriggerEnter2D" : "OnTriggerExit2D";
            Scripts(new[] { a }).ForEach(s => Send(s, message, second));
            Scripts(new[] { b }).ForEach(s => Send(s, message, first));
        }
    }

    // Takes the object out of the scene: an asset for Instantiate.
    public static void Prefab(GameObject asset) => objects.RemoveAll(Tree(asset).Contains);

    // Sets a [SerializeField] field, as loading a scene does.
    public static void Serialize(Object target, string field, object value)
    {
        ((FieldInfo)Member(target.GetType(), field)).SetValue(target, value);
    }

    internal static List<GameObject> Tree(GameObject root)
    {
        return root.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(root).ToList();
    }

    internal static void Awake(List<GameObject> tree)
    {
        foreach (MonoBehaviour script in Scripts(tree).Where(b => !b.awoken))
        {
            script.awoken = true;
            Send(script, "Awake");
        }
    }

    static List<MonoBehaviour> Scripts(IEnumerable<GameObject> tree)
    {
        return tree.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
    }

    // A destroyed object takes its children and components with it and leaves its parent.
    static void Destroy(GameObject target)
    {
        if (!target.destroyed)
        {
            target.transform.parent?.children.Remove(target.transform);
            foreach (GameObject o in Tree(target))
            {
                // Unlike Unity, which sends OnDestroy only on objects that had been active, this
                // stub sends it to every script, awoken or not.
                o.components.OfType<MonoBehaviour>().ToList().ForEach(b => Send(b, "OnDestroy"));
                o.components.ForEach(c => c.destroyed = true);
                o.destroyed = true;
                objects.Remove(o);
            }
        }
    }

    // Unity calls a script's messages even when private or declared in a base class.
    static void Send(MonoBehaviour script, string message, params object[] args)
    {
        (Member(script.GetType(), message) as MethodInfo)?.Invoke(script, args);
    }

    static MemberInfo Member(Type type, string name)
    {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        return type == null ? null : type.GetMember(name, all).FirstOrDefault() ?? Member(type.BaseType, name);
    }
}
