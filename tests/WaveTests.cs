/*
 * Drives waves, enemies, loot and projectiles through button presses and frames. Enemy counts come
 * from EnemyController.count, a static shared by every enemy, and live objects are found by name
 * prefix through Live. Several tests force an enemy into one behaviour by stopping its coroutines
 * and calling a single move or attack method, so the numbers that follow come from that method
 * alone.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Waves, enemies, loot and projectiles.</summary>
public class WaveTests : Play
{
    static PlayerController Player => PlayerController.Instance;

    /// <summary>
    /// A hit of 1000 from the player side is enough to kill any enemy spawned here.
    /// </summary>
    static void Kill(GameObject target) => HealthController.DealDamage(target, HealthController.DamagerType.Player, 1000);

    [Fact]
    public void WaveSpawnsAfterItsEffectsAndItsEndSavesHealsAndWaitsForTheNext()
    {
        Start();
        Player.healthController.Health = 50;
        // NextWave logs StartWave and shows spawn effects first. After 45 frames there is one
        // enemy per effect, each at least about 3 from the origin, and the effects are gone.
        Input.PressButton("NextWave");
        Engine.Frame();
        Assert.Contains("sound: StartWave", Output());
        int effects = Live("SpawnEffect").Count;
        Assert.True(effects >= 2);
        Assert.Equal(0, EnemyController.count);
        Engine.Frames(45);
        Assert.Equal(effects, EnemyController.count);
        Assert.Empty(Live("SpawnEffect"));
        Assert.All(Live("Enemy"), e => Assert.True(Vector3.Distance(e.transform.position, Vector3.zero) >= 2.9f));

        // Killing every enemy ends the wave. 150 frames later the wave is 1, the ability cap 11,
        // the player healed by 20, the tip shown, and the save file holds the new wave.
        Live("Enemy").ForEach(Kill);
        Engine.Frame();
        float health = Player.healthController.Health;
        Assert.Equal(0, EnemyController.count);
        Engine.Frames(150);
        Assert.Equal(1, WaveController.Instance.wave);
        Assert.Equal(11, AbilityController.Instance.maxAbilityCount);
        Assert.Equal(health + 20, Player.healthController.Health, 3);
        Assert.True(scene["WaveTip"].activeSelf);
        Assert.Contains("\"wave\":1", File.ReadAllText(Path.Combine(data, "saves", "save001.json")));

        // The next wave hides the tip and spawns at least two enemies.
        Input.PressButton("NextWave");
        Engine.Frames(50);
        Assert.False(scene["WaveTip"].activeSelf);
        Assert.True(EnemyController.count >= 2);
    }

    [Fact]
    public void WaveFifteenOpensThePortalUnlessInfinite()
    {
        // At wave 15 the portal and final tip show, and NextWave spawns nothing.
        Start();
        WaveController.Instance.wave = 15;
        Restart();
        Assert.True(scene["Portal"].activeSelf);
        Assert.True(scene["FinalTip"].activeSelf);
        Input.PressButton("NextWave");
        Engine.Frames(50);
        Assert.Equal(0, EnemyController.count);

        // With Infinity = 1 the portal stays shut and waves keep spawning.
        PlayerPrefs.SetInt("Infinity", 1);
        Restart();
        Assert.False(scene["Portal"].activeSelf);
        Input.PressButton("NextWave");
        Engine.Frames(50);
        Assert.True(EnemyController.count > 0);
    }

    [Fact]
    public void WaveRules()
    {
        Start();
        // The budget is 10 + 10 × wave, so 10 at wave 0 and 40 at wave 3.
        foreach (int wave in new[] { 0, 3 })
        {
            WaveController.Instance.wave = wave;
            int budget = 10 + 10 * wave;
            var enemies = WaveController.Instance.CreateWave();
            int spent = enemies.Sum(e => e.danger);
            // Integer division sets the ceiling per enemy: danger under 5, then under 20. The
            // total must land within 2 below the budget.
            Assert.All(enemies, e => Assert.True(e.danger < budget / 2));
            Assert.InRange(spent, budget - 2, budget);
        }

        // Points stay within half the play field. On the 2×2 field only the bounds are checked. On
        // the 30×20 field points also keep at least 3 from the origin.
        Player.playField = new Vector2(2, 2);
        Vector3 point = WaveController.Instance.GetRandomPoint();
        Assert.True(Mathf.Abs(point.x) <= 1 && Mathf.Abs(point.z) <= 1);
        Player.playField = new Vector2(30, 20);
        point = WaveController.Instance.GetRandomPoint();
        Assert.True(Vector3.Distance(point, Vector3.zero) >= 3 && Mathf.Abs(point.x) <= 15 && Mathf.Abs(point.z) <= 10);
    }

    [Fact]
    public void EnemiesScaleMoveAttackAndDieWithLoot()
    {
        Start();
        // Wave 2, one shop buff and three destroyed abilities feed the enemy scaling checked
        // below.
        WaveController.Instance.wave = 2;
        AbilityController.Instance.SetShopBuff("stepBuff/bool/true");
        AbilityController.Instance.destroyedAbilites.AddRange(new[] { "maxHealth", "maxHealth", "armor" });
        var melee = Spawn<EnemyController>("EnemyMelee", new Vector3(8, 0, 0), -90);
        var ranged = Spawn<EnemyController>("EnemyRanged", new Vector3(0, 0, -8));
        var orbit = Spawn<EnemyController>("EnemyOrbit", new Vector3(-8, 0, 0));
        Engine.Frame();
        Assert.Equal(3, EnemyController.count);
        // Expected as 20 + 5 × 2 + 10 = 40, and the spawned enemy starts at full health.
        Assert.Equal(20 + 5 * 2 + 10, melee.FinalStats.maxHealth);
        Assert.Equal(40, melee.GetComponent<HealthController>().Health);
        Assert.Equal(0.4f + 5, melee.FinalStats.armour, 3);
        Assert.Equal(3 + 2, melee.FinalStats.money);

        Player.healthController.armour = 1000;
        orbit.StopAllCoroutines();
        // Runs only the orbit movement. After 300 frames the melee enemy is within 1.6, the orbit
        // enemy about 4 away and the ranged enemy about 6.
        orbit.MOVE_AroundPlayer();
        Engine.Frames(300);
        Vector3 player = Player.transform.position;
        Assert.True(Vector3.Distance(melee.transform.position, player) < 1.6f);
        Assert.InRange(Vector3.Distance(orbit.transform.position, player), 3.5f, 4.5f);
        // Waits until the ranged enemy's Speed reaches 0 before measuring its stopping distance.
        while (ranged.GetComponent<Animator>().GetFloat("Speed") != 0)
        {
            Engine.Frame();
        }
        Assert.InRange(Vector3.Distance(ranged.transform.position, Player.transform.position), 5.7f, 6.3f);
        Assert.True(melee.GetComponent<Animator>().GetBool("Attack"));

        // A chance of 100 forces a drop: one item and a shard carrying the melee enemy's 5 money.
        // The chance then resets to 0.
        EnemyController.dopChance = 100;
        Output();
        melee.transform.position = new Vector3(10, 0, 5);
        Kill(melee.gameObject);
        Engine.Frame();
        Assert.Equal(2, EnemyController.count);
        Assert.Contains("sound: enemy_gets_killed", Output());
        Assert.Single(Live("DeathEffect"));
        Assert.Single(Item.Items);
        Assert.Equal(5, Live("MoneyShard").Single().GetComponent<MoneyShard>().money);
        Assert.Equal(0, EnemyController.dopChance);
        // At -300 no drop happens, and the kill raises the chance by 25 to -275.
        EnemyController.dopChance = -300;
        Kill(orbit.gameObject);
        Engine.Frame();
        Assert.Single(Item.Items);
        Assert.Equal(-275, EnemyController.dopChance);
    }

    [Fact]
    public void EnemyAttackRules()
    {
        Start();
        HealthController health = Player.healthController;
        // A melee enemy facing away does no harm in 15 frames, while one facing the player hits
        // for 5.
        var away = Spawn<EnemyController>("EnemyMelee", new Vector3(1, 0, 0), 90);
        Engine.Frames(15);
        Assert.Equal(100, health.Health);
        Object.Destroy(away.gameObject);
        var facing = Spawn<EnemyController>("EnemyMelee", new Vector3(1, 0, 0), -90);
        Engine.Frames(15);
        Assert.Equal(95, health.Health);
        Object.Destroy(facing.gameObject);
        // At distance 3 a forced melee attack misses, and health stays at 95.
        var far = Spawn<EnemyController>("EnemyMelee", new Vector3(3, 0, 0), -90);
        Engine.Frame();
        far.ATTACK_Melee();
        Engine.Frames(13);
        Assert.Equal(95, health.Health);
        Object.Destroy(far.gameObject);

        // A single distance attack from 4 away costs the player 4 within 120 frames (95 to 91).
        var ranged = Spawn<EnemyController>("EnemyRanged", new Vector3(0, 0, 4), 180);
        Engine.Frame();
        ranged.StopAllCoroutines();
        ranged.ATTACK_Disance(0);
        Engine.Frames(120);
        Assert.Equal(91, health.Health);
        // Any damage, even from DamagerType.None, moves the ranged enemy away from the player,
        // past z = 4.
        HealthController.DealDamage(ranged.gameObject, HealthController.DamagerType.None, 1);
        Engine.Frames(3);
        Assert.True(ranged.transform.position.z > 4);

        // Moving the orbit enemy onto the player costs 6 by contact (91 to 85).
        var orbit = Spawn<EnemyController>("EnemyOrbit", new Vector3(3, 0, 0));
        Engine.Frame();
        orbit.StopAllCoroutines();
        orbit.transform.position = Vector3.zero;
        Engine.Frame();
        Assert.Equal(85, health.Health);
        // An attack right after contact does nothing. After 31 frames it lands another 6 (85 to
        // 79).
        orbit.ATTACK_JustDamage();
        Assert.Equal(85, health.Health);
        Engine.Frames(31);
        orbit.ATTACK_JustDamage();
        Assert.Equal(79, health.Health);
    }

    [Fact]
    public void PlayerPicksUpLootAndCoinsAndTheNextWaveClearsItems()
    {
        Start();
        // Walking right picks up range first. With the cap at 1, armor stays on the floor, and the
        // shard at the same spot adds 7.
        Item.Spawn("range", new Vector3(2, 0, 0));
        Item.Spawn("armor", new Vector3(4, 0, 0));
        Object.Instantiate(Resources.Load<GameObject>("MoneyShard"), new Vector3(2, 0, 0), Quaternion.identity).GetComponent<MoneyShard>().money = 7;
        AbilityController.Instance.maxAbilityCount = 1;
        Input.SetAxis("Horizontal", 1);
        Engine.Frames(50);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal("range", AbilityContainer.abilityContainers.Single().abilityName);
        Assert.Equal(7, Shop.Money);
        Assert.Equal("armor", Item.Items.Single().abilityName);

        // Starting the next wave removes every floor item, both from the list and from the scene.
        Input.PressButton("NextWave");
        Engine.Frames(2);
        Assert.Empty(Item.Items);
        Assert.Empty(Live("Item"));
    }

    [Fact]
    public void ProjectilesFlyHitOnceAndDamageTheOtherSide()
    {
        Start();
        // Stops the orbit enemy's routines so it stays put as a target.
        var target = Spawn<EnemyController>("EnemyOrbit", new Vector3(0, 0, 3));
        Engine.Frame();
        HealthController enemy = target.GetComponent<HealthController>();
        target.StopAllCoroutines();

        Input.PressButton("Fire1");
        Engine.Frame();
        Projectile strike = Live("PlayerStrike").Single().GetComponent<Projectile>();
        // The strike measures 2.25 × 1.5 × 2.25 in world units. It is gone within 13 frames,
        // having hit the enemy 3 away once, leaving it at 30.
        Assert.Equal(new Vector3(1.5f * 1.5f, 1.5f, 1.5f * 1.5f), Vector3.Scale(strike.GetComponent<BoxCollider>().size, strike.transform.lossyScale));
        Engine.Frames(13);
        Assert.Empty(Live("PlayerStrike"));
        Assert.Equal(30, enemy.Health);
        // After a 30-frame wait, a second strike on the closer enemy takes 10 more.
        target.transform.position = new Vector3(0, 0, 2);
        Engine.Frames(30);
        Input.PressButton("Fire1");
        Engine.Frames(10);
        Assert.Equal(20, enemy.Health);

        // The bolt is given the orbit enemy as owner. It spares its owner, hits the player for 4
        // (100 to 96), and is destroyed.
        Projectile bolt = Projectile.SpawnProjectile(scene["EnemyBolt"], new Vector3(0, 0, 6), Quaternion.Euler(0, 180, 0), 4, 6, 1, target.gameObject);
        Engine.Frames(70);
        Assert.Equal(20, enemy.Health);
        Assert.Equal(96, Player.healthController.Health);
        Assert.True(bolt == null);

        var hits = 0;
        // The fan is set to survive hits and fired from the enemy side. Moving the player into its
        // path counts one hit for 3 (96 to 93), and the enemy is untouched.
        Projectile wave = Projectile.SpawnProjectile(scene["fan_attack_boss"], new Vector3(0, 0, -2), Quaternion.identity, 3, 3, 1, null, HealthController.DamagerType.Enemy);
        wave.destroyOnFirstHit = false;
        wave.onHit.AddListener(() => hits++);
        Engine.Frames(120);
        Player.transform.position = new Vector3(0, 0, 5);
        Engine.Frames(10);
        Assert.Equal(1, hits);
        Assert.Equal(93, Player.healthController.Health);
        Assert.Equal(20, enemy.Health);
    }
}
