// The start: does the engine's part for the game's one scene. It builds the scene's objects in code, plays
// one line of standard input a frame of 0.1 s and prints what the screen would show after each line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the game's one scene in code on the stub engine and drives it from standard input. The
/// constructor first reloads the engine. It then creates the GUI meters, camera, music, game
/// manager, a weapon prefab, two spawns and two players, and sets their private fields by name
/// through Engine.Serialize, as a scene file would. Play turns one line into held input, contacts
/// and calls, then steps 0.1 s frames; ToString reads the result back, and Main repeats both until
/// input ends or the game quits.
/// </summary>
public class Match
{
    public readonly Image messLeft, messRight, rage1, rage2, win;
    public readonly Slider reason;
    public readonly Player grandma, sister;
    public readonly AudioSource music;
    readonly AudioClip ultimate = new AudioClip { name = "Ultimate", length = 3 };

    public Match()
    {
        // Must come first: every new GameObject adds itself to the engine's static list, and this
        // clears whatever an earlier Match left there.
        Engine.LoadScene();
        GUIManager gui = new GameObject("GUI").AddComponent<GUIManager>();
        messLeft = Part<Image>(gui, "messMeterLeft");
        messRight = Part<Image>(gui, "messMeterRight");
        reason = Part<Slider>(gui, "reasonMeter");
        rage1 = Part<Image>(gui, "rageP1");
        rage2 = Part<Image>(gui, "rageP2");
        win = Part<Image>(gui, "winPicture");
        win.gameObject.SetActive(false);
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject audio = new GameObject("Audio");
        music = audio.AddComponent<AudioSource>();
        music.Play();
        GameManager game = new GameObject("Game").AddComponent<GameManager>();
        Engine.Serialize(game, "audioManager", audio.AddComponent<AudioManager>());

        GameObject weapon = new GameObject("Weapon") { layer = LayerMask.NameToLayer("Weapon") };
        weapon.AddComponent<BoxCollider2D>();
        weapon.AddComponent<Renderer>();
        Engine.Serialize(weapon.AddComponent<Weapon>(), "controllers", new[] { new AnimatorOverrideController() });
        // Taken out of the scene once its components are set, so it is never awoken, updated or
        // found; it only serves as the original the spawns copy.
        Engine.Prefab(weapon);
        foreach (string name in new[] { "Spawn1", "Spawn2" })
        {
            Spawn spawn = Make(name, null, name == "Spawn1" ? -2 : 2).AddComponent<Spawn>();
            Engine.Serialize(spawn, "weapon", weapon);
            Engine.Serialize(spawn, "counter", 3);
            Engine.Serialize(spawn, "delay", 2f);
        }
        grandma = MakePlayer<Grandma>("Grandma", -4);
        sister = MakePlayer<Sister>("Sister", 4);
        Engine.Serialize(game, "players", new Player[] { grandma, sister });
    }

    /// <summary>
    /// The parent is set before the position, so x is a world position; under a parent the stub
    /// stores it as an offset.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent);
        made.transform.position = new Vector3(x, 0);
        return made;
    }

    // A child of the GUI that the GUIManager's field of that name shows.
    static T Part<T>(GUIManager gui, string field) where T : Component, new()
    {
        T part = Make(field, gui.transform, 0).AddComponent<T>();
        Engine.Serialize(gui, field, part);
        return part;
    }

    static T MakePlayer<T>(string name, float x) where T : Player, new()
    {
        GameObject body = Make(name, null, x);
        body.layer = LayerMask.NameToLayer("Player");
        body.AddComponent<BoxCollider2D>();
        body.AddComponent<Animator>();
        T player = body.AddComponent<T>();
        Engine.Serialize(player, "movementSpeed", 5f);
        Engine.Serialize(player, "winPicture", new Sprite { name = name });
        // Created first, so it is child 0, which the tests reach with GetChild(0).
        Make("WeaponAnimator", body.transform, x).AddComponent<Animator>();
        // Half a unit toward the middle: Grandma's Hands sit at -3.5, Sister's at 3.5.
        Make("Hands", body.transform, x - Math.Sign(x) * 0.5f);
        GameObject nearby = Make("Nearby", body.transform, x);
        nearby.AddComponent<BoxCollider2D>();
        nearby.AddComponent<NearbyTrigger>();
        GameObject melee = Make("Melee", body.transform, x);
        // Starts disabled; Engine.Contact ignores a disabled collider, so melee contacts reach no
        // script until something enables it.
        melee.AddComponent<BoxCollider2D>().enabled = false;
        melee.AddComponent<MeleeHitbox>();
        return player;
    }

    // One line: buttons and axes held (NAME or NAME=V), contacts (enter:A:B, exit:A:B), calls and repeat:N.
    public void Play(string line)
    {
        // A new set each line, so a button counts as held only during the frames of a line that
        // names it.
        Dictionary<string, float> held = new Dictionary<string, float>();
        // repeat:N sets how many frames this line's input is held for; the last repeat in a line
        // wins, and 0 steps nothing.
        int frames = 1;
        foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = token.Split(':');
            if (parts[0] == "repeat")
            {
                frames = int.Parse(parts[1]);
            }
            else if (token == "call:PlayUltimate")
            {
                GameManager.Instance.PlayUltimate(ultimate);
            }
            else if (token == "call:HideWinPicture")
            {
                GUIManager.Instance.HideWinPicture();
            }
            else if (parts.Length == 3)
            {
                GameObject a = Find(parts[1]);
                GameObject b = Find(parts[2]);
                if (a != null && b != null)
                {
                    Engine.Contact(a, b, parts[0] == "enter");
                }
            }
            else
            {
                // Bare NAME means 1, so BP1 gives 1 and HorizontalP1=-1 gives -1; a token with a
                // colon but not three parts also lands here as a key.
                string[] pair = token.Split('=');
                held[pair[0]] = pair.Length > 1 ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 1;
            }
        }
        // All tokens are handled before the first frame, so contacts and calls fall between the
        // previous line's frames and this one's; stepping stops once the game has quit.
        for (int i = 0; i < frames && !Application.hasQuit; i++)
        {
            // The same dictionary is passed every frame, so from the second frame on, before
            // equals held and GetButtonDown is true only in the first frame of a repeat.
            Engine.Step(0.1f, held);
        }
    }

    static string Path(Transform t) => (t.parent == null ? "" : Path(t.parent) + "/") + t.gameObject.name;

    public static GameObject Find(string path)
    {
        // Only active scene objects are searched, so the prefab and hidden objects are never
        // found; when two objects share a path, the first in the engine's list wins.
        GameObject found = Object.FindObjectsOfType<Transform>().FirstOrDefault(t => Path(t) == path)?.gameObject;
        if (found == null)
        {
            Console.Error.WriteLine("no object at " + path);
        }
        return found;
    }

    static string Show(Player player)
    {
        Weapon held = player.GetWeaponHeld();
        return $"{player.gameObject.name} {player.transform.position.x:0.00} holds {(held == null ? "-" : held.gameObject.name)}";
    }

    public override string ToString()
    {
        IEnumerable<string> weapons = Object.FindObjectsOfType<Weapon>().Select(w => $"{Path(w.transform)} {w.transform.position.x:0.00}");
        return $"{Time.time:0.0}s {GameManager.Instance.GetState()} mess {messLeft.fillAmount:0.000} {messRight.fillAmount:0.000}"
            + $" reason {reason.value:0.00} rage {rage1.fillAmount:0.000} {rage2.fillAmount:0.000} {Show(grandma)} {Show(sister)}"
            + $" weapons [{string.Join(", ", weapons)}] win {(win.gameObject.activeSelf ? win.sprite.name : "-")}"
            + $" music {(music.isPlaying ? "on" : "off")} audio {Object.FindObjectsOfType<AudioSource>().Length}";
    }

    public static void Main()
    {
        // Makes the 0.00 formats in ToString print a point whatever the machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Match match = new Match();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            match.Play(line);
            Console.WriteLine(match);
            if (Application.hasQuit)
            {
                Console.WriteLine("quit");
                return;
            }
        }
    }
}
