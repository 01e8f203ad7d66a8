/*
 * Drives the boss fight and the end game through the Play harness: each test builds the scene with
 * Start, advances it with Engine frames, and reads state from singletons and named scene objects.
 * WakeBoss seeds the destroyed ability list before turning the boss on, so the scaling seen after
 * its first frame includes those entries. RunToEnd isolates one attack coroutine and collects what
 * it spawns. Output drains the captured console, so calling it before an action leaves only that
 * action's log lines for the next call. Restart reuses the same data folder, so prefs and saves
 * carry over between starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The boss, the finale, infinite mode, the hub guide and the panels.</summary>
public class FinaleTests : Play
{
    static PlayerController Player => PlayerController.Instance;

    /// <summary>
    /// Duplicates in the list are kept, and the stat checks show each copy counting once more. The
    /// single frame lets the boss do its activation work with these names already present.
    /// </summary>
    BossController WakeBoss(params string[] destroyed)
    {
        AbilityController.Instance.destroyedAbilites.AddRange(destroyed);
        scene["Boss"].SetActive(true);
        Engine.Frame();
        return scene["Boss"].GetComponent<BossController>();
    }

    /// <summary>Runs one attack alone until its coroutine ends; returns the objects it spawned, in order.</summary>
    static List<GameObject> RunToEnd(BossController boss, string attack)
    {
        // Stops the main loop and any attack in flight, so only the named attack moves the boss or
        // spawns objects during the run.
        boss.StopAllCoroutines();
        var spawned = new List<GameObject>();
        // Starting the coroutine by its string name runs the method with that name.
        Coroutine run = boss.StartCoroutine(attack);
        // Caps the run at 3000 frames. An attack still running after that fails the assert below,
        // with the attack name as the message.
        for (int i = 0; i < 3000 && !run.done; i++)
        {
            Engine.Frame();
            // Spawned objects are found by the attack's prefix before the first underscore plus
            // "_attack", so "Fan_C" looks for names starting with "Fan_attack", case-insensitively
            // through Live. Except keeps each object once, in the order first seen.
            spawned.AddRange(Live(attack.Split('_')[0] + "_attack").Except(spawned));
        }
        Assert.True(run.done, attack);
        return spawned;
    }

    [Fact]
    public void BossScalesWithDestroyedAbilitiesAndPicksAttacksThatFit()
    {
        Start();
        // The damage check further down expects 15 × 1.2 = 18 once this buff is set.
        AbilityController.Instance.SetShopBuff("willBuff/bool/true");
        Player.transform.position = new Vector3(0, 0, -9);
        // Empties the captured console, so the pattern match further down sees only what the boss
        // logs after waking.
        Output();
        BossController boss = WakeBoss("maxHealth", "maxHealth", "armor");
        // Two maxHealth entries give 500 + 500 × 0.25 × 2 = 750.
        Assert.Equal(500 + 500 * 0.25f * 2, boss.finalStats.maxHealth);
        // One armor entry gives 2 + 2 × 0.25 = 2.5.
        Assert.Equal(2 + 2 * 0.25f, boss.finalStats.armour);
        Assert.Equal(15 * 1.2f, boss.finalStats.damage, 3);
        Assert.True(boss.FindAttackByName("Health_C").allow);
        Assert.False(boss.FindAttackByName("Armour_C").allow);
        // The trailing space in the pattern requires the name to be followed by a space, so a
        // longer attack name cannot match.
        Assert.Matches("Chosed attack: (Fan_C|Health_C) ", Output());

        HealthController health = boss.GetComponent<HealthController>();
        // This deals 150 against a maximum of 750. With no reduction the boss would be at 600 and
        // the bar at 600 / 750 = 0.8. The boss's armour may lower the loss, so the bar is compared
        // with the health actually read back.
        HealthController.DealDamage(boss.gameObject, HealthController.DamagerType.Player, 150);
        Engine.Frame();
        Assert.Equal(health.Health / 750, scene["BossHealthBar"].GetComponent<Image>().fillAmount, 3);
        Assert.True(health.Health < 750);

        // Narrows Fan_C and closes Health_C, then resets rotation and restarts MainLoop alone.
        // With no attack left to pick, the loop is expected to log the no-attack message within
        // 300 frames.
        boss.FindAttackByName("Fan_C").maxAngle = 10;
        boss.FindAttackByName("Health_C").allow = false;
        boss.transform.rotation = Quaternion.identity;
        boss.StopAllCoroutines();
        boss.StartCoroutine("MainLoop");
        Engine.Frames(300);
        Assert.Contains("Boss havent attack to chose!", Output());
    }

    [Fact]
    public void EachBossAttackRunsToItsEnd()
    {
        Start();
        BossController boss = WakeBoss();
        // Player health of 10000 lets each hit be counted exactly without the player dying
        // mid-run.
        HealthController bossHealth = boss.GetComponent<HealthController>(), health = Player.healthController;
        health.maxHealth = 10000;
        health.Health = 10000;

        // With the player at the origin, the slash ends with the boss 1.5 behind, matching
        // BehindPlayer(1.5) in BossRules, and lands exactly one 15-point hit.
        RunToEnd(boss, "SimpleSlash_C");
        Assert.Equal(new Vector3(0, 0, -1.5f), boss.transform.position);
        Assert.Equal(10000 - 15, health.Health);

        // With the player one unit away, Dash_C leaves the boss in place. From four units away, it
        // carries the boss past the player's position to about z = -1.
        boss.transform.position = new Vector3(0, 0, 8);
        Player.transform.position = new Vector3(0, 0, 9);
        RunToEnd(boss, "Dash_C");
        Assert.Equal(new Vector3(0, 0, 8), boss.transform.position);
        Player.transform.position = new Vector3(0, 0, 4);
        RunToEnd(boss, "Dash_C");
        Assert.Equal(-1, boss.transform.position.z, 1);

        // After 90 frames of Armour_C, damage dealt to the boss reaches the player in full (12 in,
        // 12 lost). After 400 more frames the effect has ended and the player's health stays put.
        boss.StopAllCoroutines();
        boss.StartCoroutine("Armour_C");
        Engine.Frames(90);
        float before = health.Health;
        HealthController.DealDamage(boss.gameObject, HealthController.DamagerType.Player, 12);
        Assert.Equal(before - 12, health.Health);
        Engine.Frames(400);
        HealthController.DealDamage(boss.gameObject, HealthController.DamagerType.Player, 12);
        Assert.Equal(before - 12, health.Health);

        // Wounds the boss so Health_C has room to heal. The run is expected to add exactly 25.
        Player.transform.position = new Vector3(0, 0, -5);
        HealthController.DealDamage(boss.gameObject, HealthController.DamagerType.Player, 102);
        float wounded = bossHealth.Health;
        RunToEnd(boss, "Health_C");
        Assert.Equal(wounded + 25, bossHealth.Health);

        // Three blasts are expected, in spawn order at x = -6, then 6, then 0.
        List<GameObject> blasts = RunToEnd(boss, "AttackPower_C");
        Assert.Equal(new[] { -6f, 6f, 0f }, blasts.Select(b => b.transform.position.x));
        // Range_C is expected to spawn 20 objects over its run.
        Assert.Equal(20, RunToEnd(boss, "Range_C").Count);
        // These attacks are only checked to finish within the frame cap.
        foreach (string attack in new[] { "Fan_C", "Boom_C", "Speed_C" })
        {
            RunToEnd(boss, attack);
        }
    }

    [Fact]
    public void BossRules()
    {
        Start();
        // A single attackPower entry is enough to open AttackPower_C.
        BossController boss = WakeBoss("attackPower");
        Assert.True(boss.FindAttackByName("AttackPower_C").allow);
        // The method is private, so it is reached through reflection. Its arguments are the total
        // angle, the count and a base direction.
        MethodInfo spread = typeof(BossController).GetMethod("GetSpreadDirections", BindingFlags.Instance | BindingFlags.NonPublic);
        var three = (Quaternion[])spread.Invoke(boss, new object[] { 90f, 3, Vector3.forward });
        // Each rotation becomes a signed yaw: the angle from forward, negated when the rotated
        // vector points toward -x. A 90° spread over 3 gives -45, 0 and 45, running from one edge
        // to the other.
        Assert.Equal(new[] { -45f, 0, 45f }, three.Select(q => (float)System.Math.Round(Vector3.Angle(Vector3.forward, q * Vector3.forward) * System.Math.Sign((q * Vector3.forward).x))));
        // With a count of one, the single rotation points along the base direction.
        var one = (Quaternion[])spread.Invoke(boss, new object[] { 90f, 1, Vector3.right });
        Assert.Equal(Vector3.right, one.Single() * Vector3.forward);
        // A count of zero gives an empty array. Invoke passes the null direction to the Vector3
        // parameter as a zero vector.
        Assert.Empty((Quaternion[])spread.Invoke(boss, new object[] { 90f, 0, null }));

        // Expected results for two player poses. In both, the returned point has y = 0.
        Player.transform.SetPositionAndRotation(new Vector3(15, 2, 10), Quaternion.Euler(0, 0, 90));
        Assert.Equal(new Vector3(15, 0, 10), BossController.BehindPlayer(1.5f));
        Player.transform.SetPositionAndRotation(new Vector3(0, 0, 0), Quaternion.Euler(90, 0, 0));
        Assert.Equal(new Vector3(0, 0, -1.5f), BossController.BehindPlayer(1.5f));

        HealthController health = boss.GetComponent<HealthController>();
        // Regen(5) from 100 is expected to give 125, the same +25 as the Health_C run.
        health.Health = 100;
        boss.Regen(5);
        Assert.Equal(125, health.Health);
    }

    [Fact]
    public void WalkingIntoThePortalPlaysTheFinaleAndTheBossDeathWins()
    {
        Start();
        // Wave 15 survives the restart through the save written on quit, and the new start opens
        // the portal.
        WaveController.Instance.wave = 15;
        Restart();
        // A floor item and reduced health let the checks below show that the finale resets both.
        Item.Spawn("range", new Vector3(8, 0, 5));
        Player.healthController.Health = 50;
        // Holding forward for 80 frames walks the player into the portal.
        Input.SetAxis("Vertical", 1);
        Engine.Frames(80);
        Input.SetAxis("Vertical", 0);
        // While the finale plays, time is frozen and canvas changes are blocked.
        Assert.Equal(0, Time.timeScale);
        Assert.True(UICanvasController.Instance.blockChange);
        // The old save is deleted first, so a file appearing would prove that Save wrote during
        // the finale.
        string save = Path.Combine(data, "saves", "save001.json");
        File.Delete(save);
        SaveLoadManager.Find("SaveLoad_Game").Save();
        Assert.False(File.Exists(save));

        // After 80 more frames the portal is off with its sound faded out, items are cleared, and
        // the player is healed to 100 and placed at (0, 0, -6).
        Engine.Frames(80);
        Assert.False(scene["Portal"].activeSelf);
        Assert.True(scene["Portal"].GetComponent<AudioSource>().volume <= 0);
        Assert.Empty(Item.Items);
        Assert.Equal(100, Player.healthController.Health);
        Assert.Equal(new Vector3(0, 0, -6), Player.transform.position);
        // After 350 more frames the camera has zoomed to 7.5 and the maps have swapped, but the
        // boss is not yet awake.
        Engine.Frames(350);
        Assert.Equal(7.5f, scene["Camera"].GetComponent<Cinemachine.CinemachineVirtualCamera>().m_Lens.OrthographicSize);
        Assert.False(scene["DefaultMap"].activeSelf);
        Assert.True(scene["AbyssMap"].activeSelf && scene["PowerCharge"].activeSelf);
        Assert.False(scene["Boss"].activeSelf);
        // After 330 more frames the boss and its bar are shown and time runs again.
        Engine.Frames(330);
        Assert.True(scene["Boss"].activeSelf && scene["BossHealthBar"].activeSelf);
        Assert.Equal(1, Time.timeScale);
        // Empties the console so that only sounds logged from here on are checked.
        Output();
        Engine.Frames(200);
        Assert.Contains("sound: final_loop", Output());

        // Damage of 10000 kills the boss. Unity's == null is true for the destroyed object, and
        // CanInf = 1 is the pref that the infinite toggle test depends on.
        HealthController.DealDamage(scene["Boss"], HealthController.DamagerType.Player, 10000);
        Engine.Frames(100);
        Assert.True(scene["Win"].activeSelf);
        Assert.True(scene["Boss"] == null);
        Assert.Equal(1, PlayerPrefs.GetInt("CanInf"));
    }

    [Fact]
    public void InfiniteToggleShowsFromTheStartAfterAWinAndWritesThePref()
    {
        Start();
        // This is the Settings button, the same spot used in the HUD test. The toggle stays hidden
        // while CanInf is unset.
        Click(460, 1040);
        Assert.False(scene["InfinityToggle"].activeSelf);
        // Setting the pref mid-run changes nothing. The toggle is shown only after a restart reads
        // it.
        PlayerPrefs.SetInt("CanInf", 1);
        Engine.Frame();
        Assert.False(scene["InfinityToggle"].activeSelf);
        Restart();
        Click(460, 1040);
        Assert.True(scene["InfinityToggle"].activeSelf);
        // Each click at the screen centre flips Infinity between 1 and 0.
        Click(960, 540);
        Assert.Equal(1, PlayerPrefs.GetInt("Infinity"));
        Click(960, 540);
        Assert.Equal(0, PlayerPrefs.GetInt("Infinity"));
    }

    [Fact]
    public void HubGuideShowsItsTipsOncePerClickAtTheFirstStart()
    {
        // With guide set, the harness leaves the HubGuide pref unset, so the guide runs as on a
        // first start.
        Start(guide: true);
        Engine.Frames(2);
        Assert.True(scene["Tip1"].activeSelf);
        Assert.Equal(0, Time.timeScale);
        // The guide takes this click on the Abilities button: the panel stays closed and the guide
        // advances to its second tip.
        Click(100, 1040);
        Assert.False(scene["Abilities"].activeSelf);
        Assert.True(scene["Tip2"].activeSelf && !scene["Tip1"].activeSelf);
        // Any click advances the tips. After the third, the guide closes and time resumes.
        Click(500, 500);
        Assert.True(scene["Tip3"].activeSelf);
        Click(500, 500);
        Assert.False(scene["HubGuide"].activeSelf);
        Assert.Equal(1, Time.timeScale);

        // The harness still leaves HubGuide unset, yet the guide stays hidden, so the guide itself
        // records that it was seen.
        Restart(guide: true);
        Engine.Frames(4);
        Assert.False(scene["HubGuide"].activeSelf);
        // AllwaysShowGuide = 1 brings the guide back at every start.
        PlayerPrefs.SetInt("AllwaysShowGuide", 1);
        Restart(guide: true);
        Engine.Frames(2);
        Assert.True(scene["Tip1"].activeSelf);
    }

    [Fact]
    public void HudButtonsOpenPanelsThatPauseAndDuckTheMusic()
    {
        Start();
        AudioSource explore = scene["ExploreMusic"].GetComponent<AudioSource>();
        // Opening Abilities pauses the game. The music still fades into 0.25 to 0.4 over 120
        // frames even with timeScale at 0.
        Click(100, 1040);
        Assert.True(scene["Abilities"].activeSelf);
        Assert.Equal(0, Time.timeScale);
        Engine.Frames(120);
        Assert.InRange(explore.volume, 0.25f, 0.4f);
        // Opening the Shop replaces Abilities instead of stacking on top of it.
        Click(280, 1040);
        Assert.True(scene["Shop"].activeSelf && !scene["Abilities"].activeSelf);
        // The button at (1820, 1040) closes the open panel. Time resumes and the music rises back
        // above 0.85.
        Click(1820, 1040);
        Assert.False(scene["Shop"].activeSelf);
        Assert.Equal(1, Time.timeScale);
        Engine.Frames(120);
        Assert.True(explore.volume > 0.85f);

        // While blockChange is set, the Settings button does nothing.
        UICanvasController.Instance.blockChange = true;
        Click(460, 1040);
        Assert.False(scene["Settings"].activeSelf);
        // This call opens the canvas despite the block, and DisableCanvases leaves it open while
        // the block stands.
        UICanvasController.Instance.SetActiveCanvas_IgnoreBlock("Settings");
        UICanvasController.Instance.DisableCanvases();
        Assert.True(scene["Settings"].activeSelf);
    }
}
