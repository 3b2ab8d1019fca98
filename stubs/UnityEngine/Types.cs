// A plain stand-in for the Unity engine, not Unity's code: values, input, components and assets, with no
// drawing, sound or physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class SerializeField : Attribute
{
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z = 0)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 zero => new Vector3();
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
}

public struct Quaternion
{
    public Vector3 eulerAngles;

    public static Quaternion identity => new Quaternion();
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
}

public static class Time
{
    internal static double now;
    public static float timeScale = 1;

    public static float deltaTime { get; internal set; }
    public static float time => (float)now;
}

// The host sets the buttons and axes held in each frame.
public static class Input
{
    internal static Dictionary<string, float> held = new Dictionary<string, float>(), before = held;

    public static bool GetButton(string buttonName) => GetAxisRaw(buttonName) != 0;
    public static bool GetButtonDown(string buttonName) => GetButton(buttonName) && before.GetValueOrDefault(buttonName) == 0;
    public static float GetAxisRaw(string axisName) => held.GetValueOrDefault(axisName);
}

public static class Application
{
    public static bool hasQuit { get; internal set; }

    public static void Quit() => hasQuit = true;
}

public struct LayerMask
{
    static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };

    public static int NameToLayer(string layerName)
    {
        // Unity returns -1 for an undefined layer; this stub gives each new name the next number.
        if (!layers.TryGetValue(layerName, out int layer))
        {
            layers[layerName] = layer = layers.Count;
        }
        return layer;
    }
}

public class Collider2D : Behaviour { }
public class BoxCollider2D : Collider2D { }
public class Renderer : Behaviour { }
public class Sprite : Object { }
public class RuntimeAnimatorController : Object { }
public class AnimatorOverrideController : RuntimeAnimatorController { }

public class Animator : Behaviour
{
    public RuntimeAnimatorController runtimeAnimatorController;
    public string lastTrigger;

    public void SetTrigger(string name) => lastTrigger = name;
}

public class Camera : Behaviour
{
    /// <summary>
    /// Unity picks the first enabled camera tagged MainCamera; this stub takes any active one, with
    /// no tag or enabled check.
    /// </summary>
    public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
}

public class AudioClip : Object
{
    public float length;
}

public class AudioSource : Behaviour
{
    bool playing, paused;

    public bool isPlaying => playing && !paused;
    public void Play() => playing = true;
    public void Pause() => paused = true;
    public void UnPause() => paused = false;

    // A "One shot audio" object that goes away when the clip's length has passed.
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
    {
        GameObject shot = new GameObject("One shot audio");
        shot.transform.position = position;
        shot.AddComponent<AudioSource>().Play();
        Object.Destroy(shot, clip.length);
    }
}
