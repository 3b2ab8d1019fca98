// A plain stand-in for the Unity engine, not Unity's code: its objects, components and coroutines.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    // Unity's null rule: a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed;
        bool bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Unity's Destroy takes any object and can remove a component alone; this stub casts to
    /// GameObject, so passing a component throws.
    /// </summary>
    public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add(((GameObject)obj, Time.now + t));

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        GameObject clone = Copy(original, parent);
        clone.name += "(Clone)";
        Engine.Awake(Engine.Tree(clone));
        return clone;
    }

    static GameObject Copy(GameObject original, Transform parent)
    {
        GameObject copy = new GameObject(original.name) { layer = original.layer };
        copy.SetActive(original.activeSelf);
        copy.transform.SetParent(parent);
        copy.transform.localPosition = original.transform.localPosition;
        foreach (Component component in original.components.Skip(1))
        {
            // A shallow copy: unlike Unity, references to objects inside the original are not
            // remapped to the clone's, and the awoken and started flags carry over.
            Component clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        foreach (Transform child in original.transform.children)
        {
            Copy(child.gameObject, copy.transform);
        }
        return copy;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
    }
}

public class GameObject : Object
{
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>()
    {
        Transform t = transform;
        while (t.parent != null && t.GetComponent<T>() == null)
        {
            t = t.parent;
        }
        return t.GetComponent<T>();
    }
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation;
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }

    public Vector3 position
    {
        // Ignores parent rotation and scale, unlike Unity.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public void SetParent(Transform newParent)
    {
        Vector3 world = position;
        parent?.children.Remove(this);
        parent = newParent;
        parent?.children.Add(this);
        position = world;
    }

    public Transform GetChild(int index) => children[index];
    public void Rotate(float x, float y, float z) => localRotation.eulerAngles += new Vector3(x, y, z);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine coroutine = new Coroutine { owner = this, routine = routine };
        if (coroutine.Next())
        {
            Engine.coroutines.Add(coroutine);
        }
        return coroutine;
    }
}

public class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal double resumeAt;

    // Runs the routine up to its next yield; a WaitForSeconds holds it for that much game time.
    internal bool Next()
    {
        bool more = routine.MoveNext();
        // A null yield sets resumeAt to now. A coroutine started during a Step's Awake, Start or
        // Update therefore runs again in that same Step, where Unity waits a frame.
        resumeAt = Time.now + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
        return more;
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds) => this.seconds = seconds;
}
