/*
 * Checks the game's rules end to end: each test feeds a new Match input lines and asserts on
 * meters, state, held weapons and objects found by path. Expected numbers follow from 0.1 s
 * frames, so a player at speed 5 covers 0.5 per frame.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static Match;
using Object = UnityEngine.Object;

// The tests share the engine's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scene through the start's own frame reader, one line a frame of 0.1 s.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so every test gets a freshly rebuilt scene.
    /// </summary>
    readonly Match match = new Match();

    void Play(params string[] lines)
    {
        Array.ForEach(lines, match.Play);
    }

    float Mess => match.messLeft.fillAmount;
    static GameManager.State State => GameManager.Instance.GetState();

    [Fact]
    public void FirstFrameStartsTheRound()
    {
        Play("");
        Assert.Equal(GameManager.State.Fight, State);
        Assert.Equal(1, match.messLeft.fillAmount, 0.01f);
        Assert.Equal(1, match.messRight.fillAmount, 0.01f);
        Assert.Equal(0.5f, match.reason.value);
        Assert.False(match.win.gameObject.activeSelf);
    }

    [Fact]
    public void PlayersWalk()
    {
        Animator animator = match.grandma.GetComponent<Animator>();
        // Four moving frames at 5 units/s × 0.1 s take Grandma from -4 to -2 and Sister from 4 to
        // 2; the empty first line moves no one.
        Play("", "HorizontalP1=1 HorizontalP2=-1 repeat:4");
        Assert.Equal(-2, match.grandma.transform.position.x, 0.001f);
        Assert.Equal(2, match.sister.transform.position.x, 0.001f);
        Assert.Equal("StartWalking", animator.lastTrigger);
        Play("");
        Assert.Equal("StopWalking", animator.lastTrigger);
    }

    [Fact]
    public void NearbyWeaponIsTakenInHand()
    {
        // The first frame lets Spawn1 make its weapon, and the second reports it in Grandma's
        // Nearby trigger with BP1 pressed. Taking it reparents it under Hands, at x -3.5.
        Play("", "enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "BP2");
        Weapon weapon = match.grandma.GetWeaponHeld();
        Assert.Same(Find("Grandma/Hands/Weapon(Clone)"), weapon.gameObject);
        Assert.Equal(Find("Grandma/Hands").transform.position.x, weapon.transform.position.x);
        Assert.False(weapon.GetComponent<BoxCollider2D>().enabled || weapon.GetComponent<Renderer>().enabled);
        Assert.Same(weapon.GetAnimator(0), match.grandma.transform.GetChild(0).GetComponent<Animator>().runtimeAnimatorController);
        Assert.Null(match.sister.GetWeaponHeld());
    }

    [Fact]
    public void SpawnMakesThreeWeaponsTwoSecondsApart()
    {
        Play("", "enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "repeat:19");
        Assert.Null(Find("Spawn1/Weapon(Clone)"));
        // The second Spawn1 weapon goes to Sister and the third to Grandma; 40 more frames bring
        // no fourth, in line with the spawn counter of 3.
        Play("", "enter:Spawn1/Weapon(Clone):Sister/Nearby BP2 BP1", "repeat:20", "enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1");
        Assert.True(match.grandma.GetWeaponHeld() != null);
        Play("repeat:40");
        Assert.Null(Find("Spawn1/Weapon(Clone)"));
    }

    [Fact]
    public void ThrownWeaponFliesAndHitsSister()
    {
        Play("", "enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "", "BP1", "repeat:4");
        Weapon weapon = match.grandma.GetWeaponHeld();
        Play("");
        Assert.True(weapon.GetThrowed() && match.grandma.GetWeaponHeld() == null);
        Play("");
        // 2 units right of Grandma's Hands at -3.5, and turned -36 degrees about z.
        Assert.Equal(-1.5f, weapon.transform.position.x, 0.001f);
        Assert.Equal(-36, weapon.transform.localRotation.eulerAngles.z, 0.001f);
        float mess = Mess;
        Play("enter:Grandma/Hands/Weapon(Clone):Sister");
        Assert.Equal(0.6f, match.reason.value, 0.001f);
        // Compared with ==, whose stub overload treats a destroyed object as null; Assert.Null
        // checks the reference only and would fail here.
        Assert.True(weapon == null);
        // The drop here (0.101 over one frame) and in the strike test (0.102 over two) fit 0.1 per
        // hit plus 0.001 per frame.
        Assert.Equal(mess - 0.101f, Mess, 0.0001f);
    }

    [Fact]
    public void EnemyThrownWeaponIsCaughtFirstButNeverOnesOwn()
    {
        Play("", "enter:Spawn2/Weapon(Clone):Sister/Nearby BP2", "", "BP2 enter:Spawn1/Weapon(Clone):Grandma/Nearby", "repeat:6");
        GameObject thrown = Find("Sister/Hands/Weapon(Clone)");
        // The thrown weapon enters Grandma's Nearby while the Spawn1 weapon is still there, and
        // BP1 takes the thrown one.
        Play("enter:Sister/Hands/Weapon(Clone):Grandma/Nearby", "BP1");
        Assert.Same(thrown, match.grandma.GetWeaponHeld().gameObject);
        // She throws it, then lets it reach her own Nearby with BP1 pressed, and she does not take
        // it back.
        Play("", "BP1 exit:Spawn1/Weapon(Clone):Grandma/Nearby", "repeat:6", "enter:Grandma/Hands/Weapon(Clone):Grandma/Nearby", "BP1");
        Assert.True(match.grandma.GetWeaponHeld() == null);
    }

    [Fact]
    public void StrikeHitsOnlyWithAWeaponAndWhileTheMeleeIsOut()
    {
        BoxCollider2D melee = Find("Grandma/Melee").GetComponent<BoxCollider2D>();
        Play("", "AP1");
        Assert.False(melee.enabled);
        Play("enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "", "AP1 BP1");
        Assert.False(melee.enabled);
        // Reported five frames after the AP1 frame, the contact leaves reason at 0.5; reported
        // right after it, the contact scores.
        Play("repeat:6", "AP1", "repeat:5", "enter:Grandma/Melee:Sister");
        Assert.Equal(0.5f, match.reason.value);
        float mess = Mess;
        Play("AP1", "enter:Grandma/Melee:Sister");
        Assert.Equal(0.6f, match.reason.value, 0.001f);
        Assert.True(match.grandma.GetWeaponHeld() == null);
        Assert.Equal(mess - 0.102f, Mess, 0.0001f);
    }

    [Fact]
    public void StrikeParriesAnEnemyThrownWeapon()
    {
        Play("", "enter:Spawn2/Weapon(Clone):Sister/Nearby BP2 enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "", "BP2", "repeat:6", "AP1");
        float mess = Mess;
        // The strike meets Sister's thrown weapon: both weapons are gone and the left mess meter
        // drops by 0.201.
        Play("enter:Grandma/Melee:Sister/Hands/Weapon(Clone)");
        Assert.Empty(Object.FindObjectsOfType<Weapon>());
        Assert.True(match.grandma.GetWeaponHeld() == null);
        Assert.Equal(mess - 0.201f, Mess, 0.0001f);
    }

    [Fact]
    public void ThrownWeaponsOfBothPlayersDestroyEachOther()
    {
        Play("", "enter:Spawn2/Weapon(Clone):Sister/Nearby BP2 enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "", "BP1 BP2", "repeat:6");
        float mess = Mess;
        Play("enter:Grandma/Hands/Weapon(Clone):Sister/Hands/Weapon(Clone)");
        Assert.Empty(Object.FindObjectsOfType<Weapon>());
        Assert.Equal(mess - 0.201f, Mess, 0.0001f);
    }

    [Fact]
    public void ReasonStopsAtOneAndGrandmaWinsFromHalfUp()
    {
        Play("");
        for (int i = 0; i < 6; i++)
        {
            // Six strikes alternate Spawn1 and Spawn2 weapons; at 0.1 each they would take reason
            // from 0.5 to 1.1, but it stays at 1, and the Slider itself does not clamp.
            Play($"enter:Spawn{i % 2 + 1}/Weapon(Clone):Grandma/Nearby BP1", "AP1", "enter:Grandma/Melee:Sister", i % 2 == 0 ? "repeat:5" : "repeat:25");
        }
        Assert.Equal(1f, match.reason.value);
        Play("repeat:300");
        Assert.Equal(GameManager.State.RoundEnd, State);
        Assert.Equal("Grandma", match.win.sprite.name);
    }

    [Fact]
    public void SisterWinsBelowHalfAndTheEndedRoundIgnoresButtons()
    {
        // Four lines plus 890 frames make 89.4 s, so the round is still on at 89.4 s and over by
        // 90.4 s.
        Play("", "enter:Spawn2/Weapon(Clone):Sister/Nearby BP2", "AP2", "enter:Sister/Melee:Grandma", "repeat:890");
        Assert.Equal(0.4f, match.reason.value, 0.001f);
        Assert.Equal(GameManager.State.Fight, State);
        Play("repeat:10");
        Assert.Equal(GameManager.State.RoundEnd, State);
        Assert.Equal("Sister", match.win.sprite.name);
        // After the round ends, a pickup with BP1 and a call to HideWinPicture both change
        // nothing.
        Play("enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1 call:HideWinPicture");
        Assert.True(match.grandma.GetWeaponHeld() == null);
        Assert.True(match.win.gameObject.activeSelf);
    }

    [Fact]
    public void RageFillsAndStopsAtOne()
    {
        Play("repeat:10");
        // Ten frames (1 s) give 0.02, so the rate is 0.02 per second; 50 more seconds would pass
        // 1, and fillAmount stops there.
        Assert.Equal(0.02f, match.rage1.fillAmount, 0.0001f);
        Assert.Equal(0.02f, match.rage2.fillAmount, 0.0001f);
        Play("repeat:500");
        Assert.Equal(1f, match.rage1.fillAmount);
        Assert.Equal(1f, match.rage2.fillAmount);
    }

    [Fact]
    public void PauseHoldsTheGameUntilPressedAgain()
    {
        // Pause is held for two frames but counts as a press only in the first.
        Play("", "enter:Spawn1/Weapon(Clone):Grandma/Nearby BP1", "", "BP1", "Pause repeat:2");
        float mess = Mess;
        float rage = match.rage1.fillAmount;
        Play("HorizontalP1=1 repeat:20");
        Assert.Equal(GameManager.State.Pause, State);
        Assert.Equal(mess, Mess);
        Assert.Equal(rage, match.rage1.fillAmount);
        Assert.Equal(-4, match.grandma.transform.position.x);
        Play("Pause", "repeat:3");
        Assert.Equal(GameManager.State.Fight, State);
        Assert.True(match.grandma.GetWeaponHeld() != null);
        Play("HorizontalP1=1");
        Assert.True(match.grandma.GetWeaponHeld() == null);
        // One frame at speed 5 after unpausing moves Grandma 0.5, from -4 to -3.5.
        Assert.Equal(-3.5f, match.grandma.transform.position.x, 0.001f);
    }

    [Fact]
    public void EscapeQuitsTheStart()
    {
        // Escape quits during the second frame, so the output is two status lines, then quit, and
        // the third input line is never read; audio 1 counts the music alone.
        Console.SetIn(new StringReader("\nEscape\n\n"));
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Main();
        Assert.EndsWith("audio 1\nquit\n", output.ToString().Replace("\r", ""));
        Assert.Equal(3, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public void UltimatePausesTheMusicForSixSeconds()
    {
        Play("", "call:PlayUltimate");
        Assert.False(match.music.isPlaying);
        Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Length);
        // Counting frames, this line ends at 3.0 s with two sources and the next at 3.1 s with
        // one; the music is still paused at 6.0 s and plays again at 6.1 s.
        Play("call:PlayUltimate", "repeat:27");
        Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Length);
        Play("");
        Assert.Single(Object.FindObjectsOfType<AudioSource>());
        Play("repeat:29");
        Assert.False(match.music.isPlaying);
        Play("");
        Assert.True(match.music.isPlaying);
    }
}
