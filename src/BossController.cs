/*
 * Drives a boss enemy. On Start it computes final stats from the starting values, scaled by how
 * often each ability name appears in AbilityController's destroyed list, and enables one special
 * attack for the most frequent kind. It then runs an endless coroutine that measures the player's
 * distance and facing angle, picks a random eligible attack, and runs the coroutine method with
 * that attack's name to completion. Attack coroutines spawn projectile prefabs through
 * SimpleAttack, which looks them up by GameObject name. Geometry helpers read the player's
 * position and play field from PlayerController.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using static HealthController;

/// <summary>
/// Initialize reads HealthController and Animator with GetComponent, so these required components
/// guarantee both lookups succeed.
/// </summary>
[RequireComponent(typeof(HealthController), typeof(BoxCollider), typeof(Animator))]
public class BossController : MonoBehaviour
{
    /// <summary>
    /// Holds the stats actually used in combat, filled once by Initialize; nothing else in this
    /// class writes them.
    /// </summary>
    [System.Serializable] public class FinalStatsData {
        public float maxHealth;
        public float speed;
        public float attackSpeed;
        public float damage;
        public float range;
        public float armour;
    }
    /// <summary>
    /// Designer-set base values that Initialize copies into finalStats before any scaling.
    /// </summary>
    [System.Serializable] public class StartStatsData
    {
        public float armour;
        public float maxHealth = 100;
        public float speed = 3;
        public float attackSpeed = 1;
        public float damage = 10;
        public float range = 1;
    }
    /// <summary>
    /// Fraction of the base value added per destroyed ability of the matching kind; 0 leaves that
    /// stat unscaled.
    /// </summary>
    [System.Serializable] private class SkillsScalingData
    {
        public float health;
        public float speed;
        public float attackSpeed;
        public float damage;
        public float range;
        public float armour;
    }
    
    /// <summary>
    /// Describes one attack. attackName must equal a coroutine method name in this class, because
    /// MainLoop starts it by string. The attack is eligible only when allow is true and distance
    /// and angle both fall inside their inclusive ranges; the default angles 90 to 180 mean the
    /// player is beside or behind the boss.
    /// </summary>
    [System.Serializable]public class BossAttack
    {
        public string attackName = "pls add some :(";
        public float minDistance;
        public float maxDistance = 1;
        
        public float minAngle = 90;
        public float maxAngle = 180;
        
        public bool allow;
    }
    
    [HideInInspector]
    public FinalStatsData finalStats { get; private set; } = new FinalStatsData();
    
    [SerializeField] private StartStatsData _startStats = new();
    [SerializeField] private SkillsScalingData _skillsScalings = new();

    /// <summary>
    /// Invoked in Initialize before any stats are computed or the attack loop starts.
    /// </summary>
    [SerializeField] private UnityEvent _onInitialize = new();
    
    /// <summary>
    /// Guards Start so Initialize runs at most once.
    /// </summary>
    bool Initializated = false;
    
    private HealthController _healthController;
    private Animator _bodyAnimator;
    [SerializeField] private SpriteRenderer _bodyRenderer;
    /// <summary>
    /// Projectile prefabs that FindAttack matches by GameObject name; element 0 is the fallback
    /// when no name matches.
    /// </summary>
    [SerializeField] private GameObject[] _attacksObj;
    /// <summary>
    /// Element 0 is the fallback run when nothing else qualifies; MainLoop never picks it at
    /// random, since its filtering starts at index 1.
    /// </summary>
    [SerializeField] private BossAttack[] _attacks;

    [SerializeField] private Image _healthUI;

    [Header("Required positions")]
    [SerializeField] private Transform attackPowerLeft;
    [SerializeField] private Transform attackPowerRight;

    [Header("Required onObject effects")]
    [SerializeField] private ParticleSystem dashParticals;
    [SerializeField] private TMP_Text finalText;

    private void Initialize()
    {
        _healthController = GetComponent<HealthController>();
        _bodyAnimator = GetComponent<Animator>();
        
        _onInitialize.Invoke();
        _healthController.onDead.AddListener(() =>
        {
            SoundController.Instance.PlaySound("Dead");
        });
        
        finalStats.maxHealth = _startStats.maxHealth;
        finalStats.speed = _startStats.speed;
        finalStats.attackSpeed = _startStats.attackSpeed;
        finalStats.damage = _startStats.damage;
        finalStats.armour = _startStats.armour;
        finalStats.range = _startStats.range;
        // Tracks the highest count among the five ability kinds.
        int max = 0;
        // Each count is the number of matching entries in the destroyed list. Scaling is linear,
        // not compounding: base maxHealth 100, health scaling 0.1 and 3 "maxHealth" entries give
        // 100 + 100 × 0.1 × 3 = 130.
        var healthCount = AbilityController.Instance.destroyedAbilites.Count((x) => { return x == "maxHealth"; }); max = Mathf.Max(healthCount,max);
        finalStats.maxHealth += finalStats.maxHealth * _skillsScalings.health * healthCount;
        var speedCount = AbilityController.Instance.destroyedAbilites.Count((x) => { return x == "speed"; }); max = Mathf.Max(speedCount,max);
        finalStats.speed += finalStats.speed * _skillsScalings.speed * speedCount;
        // The "speed" count also scales attack speed, using the attackSpeed scaling factor.
        finalStats.attackSpeed += finalStats.attackSpeed * _skillsScalings.attackSpeed * speedCount;
        var armorCount = AbilityController.Instance.destroyedAbilites.Count((x) => { return x == "armor"; }); max = Mathf.Max(armorCount,max);
        finalStats.armour += finalStats.armour * _skillsScalings.armour * armorCount;
        var rangeCount = AbilityController.Instance.destroyedAbilites.Count((x) => { return x == "range"; }); max = Mathf.Max(rangeCount,max);
        finalStats.range += finalStats.range * _skillsScalings.range * rangeCount;
        var attackPowerCount = AbilityController.Instance.destroyedAbilites.Count((x) => { return x == "attackPower"; }); max = Mathf.Max(attackPowerCount,max);
        finalStats.damage += finalStats.damage * _skillsScalings.damage * attackPowerCount;

        // Only one special attack is enabled. Ties go to the earliest kind in this chain, so equal
        // health and speed counts unlock Health_C. With no destroyed abilities at all, none is
        // enabled.
        if (max != 0){
            if(healthCount == max)
                FindAttackByName("Health_C").allow = true;
            else if(speedCount == max)
                FindAttackByName("Speed_C").allow = true;
            else if(armorCount == max)
                FindAttackByName("Armour_C").allow = true;
            else if(rangeCount == max)
                FindAttackByName("Range_C").allow = true;
            else if(attackPowerCount == max)
                FindAttackByName("AttackPower_C").allow = true;
        }

        // Applied after ability scaling, so it multiplies the already scaled damage: 13 becomes
        // 15.6.
        if ((bool)AbilityController.Instance.shopBuffs["willBuff"])
        {
            finalStats.damage *= 1.2f;
        }

        // StartCoroutine runs MainLoop synchronously up to its first yield, so the first attack
        // begins here, before SetMaxHealth below.
        StartCoroutine(MainLoop());

        _healthController.onDead.AddListener(() =>
        {
            _bodyAnimator.SetTrigger("Dead");
        });
        _healthController.SetMaxHealth(finalStats.maxHealth);
        Initializated = true;
    }
    private void Start()
    {
        if (!Initializated)
        {
            Initialize();
        }
    }
    private void Update()
    {
        // Health over maxHealth gives the bar's 0–1 fill, e.g. 30 of 120 fills it a quarter.
        _healthUI.fillAmount = _healthController.Health / _healthController.maxHealth;
    }
    
    /// <summary>
    /// Omitted arguments act as sentinels: a zero position means the boss's own position, and NaN
    /// damage, speed and range fall back to finalStats.damage, 0 (a stationary projectile) and 1. A
    /// caller that passes the world origin as the position therefore gets the boss's position
    /// instead.
    /// </summary>
    public Projectile SimpleAttack(string attackName, Vector3 positon = default,  Quaternion rotation = default, float damage = float.NaN, float speed = float.NaN, float range = float.NaN)
    {
        var attack = FindAttack( attackName);
        if (positon == default(Vector3))
        {
            positon = transform.position;
        }

        if (rotation == default(Quaternion))
        {
            rotation = transform.rotation;
        }
        
        if (float.IsNaN(damage))
        {
            damage = finalStats.damage;
        }

        if (float.IsNaN(speed))
        {
            speed = 0;
        }

        if (float.IsNaN(range))
        {
            range = 1;
        }
        
        return Projectile.SpawnProjectile(attack, positon, rotation, damage, speed, range, gameObject);
    }
    /// <summary>
    /// Linear search by GameObject name; the first match wins, and unknown names yield
    /// _attacksObj[0].
    /// </summary>
    public GameObject FindAttack(string attackName)
    {
        foreach (var attack in _attacksObj)
        {
            if (attack.name == attackName)
            {
                return attack;
            }
        }
        return _attacksObj[0];
    }
    
    /// <summary>
    /// Each pass waits for the chosen attack coroutine to finish before measuring again, so attacks
    /// never overlap.
    /// </summary>
    private IEnumerator MainLoop()
    {
        while (true)
        {
            float distance = DistanceToPlayer();
            float angle = GetAngleToPlayer();

            var validAttacks = new List<BossAttack>();
            for (int i = 1; i < _attacks.Length; i++)
            {
                var attack = _attacks[i];
                if (attack.minDistance <= distance && attack.maxDistance >= distance &&
                    attack.minAngle <= angle && attack.maxAngle >= angle && attack.allow)
                {
                    validAttacks.Add(attack);
                }
            }

            if (validAttacks.Count == 0)
            {
                // StartCoroutine with a string starts the method of that name on this component,
                // so the fallback entry's attackName must match a method exactly.
                yield return StartCoroutine(_attacks[0].attackName);
                Debug.Log("Boss havent attack to chose! " + 
                          "Distance: " + distance + ". Angle: " + angle + ".");
            }
            else
            {
                // The integer overload of Random.Range excludes its upper bound, so every index in
                // validAttacks is possible.
                int rand = Random.Range(0, validAttacks.Count);
                Debug.Log("Chosed attack: " + validAttacks[rand].attackName + " " +
                          "Distance: " + distance + ". Angle: " + angle + ".");

                yield return StartCoroutine(validAttacks[rand].attackName);
                // The extra one-second pause follows only randomly chosen attacks, not the
                // fallback.
                if ((bool)AbilityController.Instance.shopBuffs["willBuff"])
                    yield return new WaitForSeconds(1.0f);
            }
        }
    }
    
    public IEnumerator Fan_C()
    {
        // Turns at 180 degrees per second until within 0.5 degrees of the player.
        yield return StartCoroutine(RotateTowardsPlayer(180f, 0.5f));
        // Three directions across 90 degrees: −45, 0 and +45 degrees around the boss's forward.
        var spreadDirections = GetSpreadDirections(90f, 3);
    
        _bodyAnimator.SetTrigger("Fan");

        foreach (var direction in spreadDirections)
        {
            SimpleAttack("fan_attack_boss",transform.position, direction, speed: finalStats.speed);
            SoundController.Instance.PlaySound("FireBall");
            SoundController.Instance.PlaySound("FireBall");
            SoundController.Instance.PlaySound("FireBall");
            yield return new WaitForSeconds(0.25f);
        }
        
        yield return new WaitForSeconds(1.0f);
    }
    
    public IEnumerator SimpleSlash_C()
    {
        yield return StartCoroutine(RotateTowardsPlayer(360, 0.5f));
        
        // Teleports first, then turns to face the player from the new spot.
        transform.position = BehindPlayer(1.5f);
        yield return StartCoroutine(RotateTowardsPlayer(720, 0.5f));
        
        _bodyAnimator.SetTrigger("Slash");
        SoundController.Instance.PlaySound("BossSlash");
        yield return new WaitForSeconds(0.65f);

        // Hits only if the player is still within 2.5 units and within 150 degrees of the boss's
        // forward after the 0.65-second wind-up.
        if (DistanceToPlayer() < 2.5f && GetAngleToPlayer() <= 150f)
        {
            _healthController.DealDamage(PlayerController.Instance.gameObject, finalStats.damage);
        }
        yield return new WaitForSeconds(3.0f);
    }
    
    
    
    public IEnumerator Dash_C()
    {
        // The 5-degree threshold makes this aim much looser than the other attacks.
        yield return StartCoroutine(RotateTowardsPlayer(200, 5f));

        // The dash covers 9 units straight ahead. If the end point lies outside the play field,
        // the attack ends at once with no effects or pause.
        var endPoint = transform.position + transform.forward * 9;

        if (!IsOnPlayField(endPoint))
        {
            yield break;
        }
            
        dashParticals.Play();

        _bodyAnimator.SetTrigger("Dash");
        SoundController.Instance.PlaySound("BossDash");
        yield return new WaitForSeconds(0.25f);

        SoundController.Instance.PlaySound("BossDash");
        SoundController.Instance.PlaySound("BossDash");
        yield return new WaitForSeconds(0.5f);
        
        dashParticals.Stop();

        // The damaging projectile sits at the midpoint of the dash path and faces along it, so it
        // covers the line the boss crossed.
        GetPositionAndRotationBetween( transform.position, endPoint, out var position, out var rotation);
        // Movement is an instant teleport after the 0.75-second effects, not an interpolated
        // slide.
        transform.position = endPoint;
            
        SimpleAttack("dash_attack_boss", position, rotation);
        yield return new WaitForSeconds(1);
    }

    public IEnumerator Boom_C()
    {
        _bodyAnimator.SetTrigger("Boom");
        // Both spawns use the boss's position; the second, damaging one comes 1.25 seconds after
        // the visual warning.
        SimpleAttack("boom_effect_boss");
        yield return new WaitForSeconds(1.25f);
        
        SimpleAttack("boom_attack_boss");
        yield return new WaitForSeconds(3f);
    }
    
    public IEnumerator Speed_C()
    {
        yield return StartCoroutine(RotateTowardsPlayer(720f, 0.5f));
        transform.position = BehindPlayer(1.5f);
        
        _bodyAnimator.SetTrigger("Invisible");
        yield return new WaitForSeconds(1f);

        // Ten independent uniform points on the play field, struck 0.1 seconds apart, each with a
        // random yaw.
        var points = GetRandomPoints(10);

        foreach (var point in points)
        {
            var rot = Quaternion.Euler(0, Random.Range(0, 360), 0);
            
            SimpleAttack("speed_attack_boss", point, rot);
            
            yield return new WaitForSeconds(0.1f);
        }
        
        
        yield return new WaitForSeconds(1f);
    }
    
    public IEnumerator Armour_C()
    {
        _bodyAnimator.SetBool("Armour", true);
        SimpleAttack("armour_effect_boss");
        
        yield return new WaitForSeconds(1f);
        
        // For four seconds, every damage event the boss receives also deals that amount to the
        // player through StashDamage. Removing the same method group afterwards ends the effect.
        _healthController.onDamaged.AddListener(StashDamage);
        
        yield return new WaitForSeconds(4f);
        
        _healthController.onDamaged.RemoveListener(StashDamage);
        
        _bodyAnimator.SetBool("Armour", false);
        yield return new WaitForSeconds(1.1f);
    }
    
    public IEnumerator AttackPower_C()
    {
        // Resets to the origin facing identity, so the third strike lands at the origin.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        _bodyAnimator.SetTrigger("AttackPower");

        yield return new WaitForSeconds(1f);

        var attacks = new List<System.Action>();
        attacks.Add(() =>
        {
            SimpleAttack("attackPower_attack_boss", attackPowerLeft.position,  Quaternion.identity);
        });
        attacks.Add(() =>
        {
            SimpleAttack("attackPower_attack_boss", attackPowerRight.position, Quaternion.identity);
        });
        attacks.Add(() =>
        {
            SimpleAttack("attackPower_attack_boss");
        });

        // Left marker, right marker, then the boss's own position, two seconds apart.
        foreach (var attack in attacks)
        {
            attack();
            yield return new WaitForSeconds(2);
        }
    }
    
    public IEnumerator Health_C()
    {
        transform.position = Vector3.zero;
        yield return StartCoroutine(RotateTowardsPlayer(1080f, 0.1f));
        _bodyAnimator.SetTrigger("Health");
        
        yield return new WaitForSeconds(0.65f);

        SoundController.Instance.PlaySound("FireBall");
        SoundController.Instance.PlaySound("FireBall");
        SoundController.Instance.PlaySound("FireBall");
        
        // Five directions across 271 degrees: a step of 67.75 gives −135.5, −67.75, 0, 67.75 and
        // 135.5 degrees.
        var directions = GetSpreadDirections(271, 5);
        foreach (var direction in directions)
        {
            // Each projectile that reports a hit heals the boss by 5% of its max health through
            // Regen.
            SimpleAttack("health_attack_boss",rotation: direction, speed: finalStats.speed).onHit
                .AddListener(() => { Regen(5); });
        }
        
        yield return new WaitForSeconds(3f);
    }
    
    public IEnumerator Range_C()
    {
        var points = GetRandomPoints(20);
        _bodyAnimator.SetBool("Range", true);

        foreach (var point in points)
        {
            SimpleAttack("range_attack_boss",point, Quaternion.identity);
            yield return new WaitForSeconds(0.25f);
            // After each strike the boss turns toward the player at 1080 degrees per second,
            // stopping within 10 degrees.
            yield return StartCoroutine(RotateTowardsPlayer(1080f, 10f));
        }
        
        _bodyAnimator.SetBool("Range", false);
        yield return new WaitForSeconds(1f);
    }
    
    /// <summary>
    /// Spreads directionCount rotations evenly across coneAngle, centred on startDirection or the
    /// boss's forward, by rotating it about world up. A count of 1 returns just the base direction;
    /// counts below 1 log an error and return an empty array.
    /// </summary>
    Quaternion[] GetSpreadDirections(float coneAngle, int directionCount, Vector3? startDirection = null)
    {
        if (directionCount < 1)
        {
            Debug.LogError("Direction count must be at least 1.");
            return new Quaternion[0];
        }

        Vector3 baseDirection = startDirection ?? transform.forward;
        Quaternion[] directions = new Quaternion[directionCount];

        if (directionCount == 1)
        {
            directions[0] = Quaternion.LookRotation(baseDirection);
            return directions;
        }

        float angleStep = coneAngle / (directionCount - 1);
        float startAngle = -coneAngle * 0.5f;

        for (int i = 0; i < directionCount; i++)
        {
            float currentAngle = startAngle + angleStep * i;
            Quaternion rotation = Quaternion.AngleAxis(currentAngle, Vector3.up);
            directions[i] = Quaternion.LookRotation(rotation * baseDirection);
        }

        return directions;
    }
    /// <summary>
    /// Unsigned angle from 0 to 180 between the boss's forward and the horizontal direction to the
    /// player, so left and right are treated alike.
    /// </summary>
    float GetAngleToPlayer()
    {
        Vector3 dir = PlayerController.Instance.transform.position - transform.position;
        dir.y = 0;
        return Vector3.Angle(transform.forward, dir);
    }
    /// <summary>
    /// With the default t of 0.5 the position is the midpoint. The rotation faces from start toward
    /// end on the horizontal plane.
    /// </summary>
    void GetPositionAndRotationBetween(Vector3 start, Vector3 end, out Vector3 position, out Quaternion rotation, float t = 0.5f)
    {
        position = Vector3.Lerp(start, end, t);

        Vector3 direction = end - start;
        direction.y = 0; // Lock rotation to the horizontal plane
        rotation = Quaternion.LookRotation(direction);
    }
    /// <summary>
    /// speed is in degrees per second and scaled by frame time, so turning is frame-rate
    /// independent. While the player is within 0.001 units horizontally, nothing rotates and the
    /// loop keeps waiting frames, returning only once the facing is within angleThreshold.
    /// </summary>
    public IEnumerator RotateTowardsPlayer(float speed, float angleThreshold)
    {
        Transform playerTransform = PlayerController.Instance.transform;

        while (true)
        {
            Vector3 directionToPlayer = playerTransform.position - transform.position;
            directionToPlayer.y = 0;

            if (directionToPlayer.magnitude > 0.001f)
            {
                Quaternion lookRotation = Quaternion.LookRotation(directionToPlayer);

                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation,
                    lookRotation,
                    speed * Time.deltaTime
                );

                if (Quaternion.Angle(transform.rotation, lookRotation) <= angleThreshold)
                    yield break;
            }

            yield return null;
        }
    }
    /// <summary>
    /// Signature matches onDamaged, so it can be added and removed as a listener; it deals the
    /// received amount to the player.
    /// </summary>
    private void StashDamage(float damage, HealthController damager)
    {
        _healthController.DealDamage(PlayerController.Instance.gameObject, damage);
    }

    /// <summary>
    /// The play field is a rectangle centred on the origin, with playField.x as its width along X
    /// and playField.y as its depth along Z. Every point has y = 0.
    /// </summary>
    static Vector3[] GetRandomPoints(int count)
    {
        var pField = PlayerController.Instance.playField;
        float width = pField.x / 2f;
        float height = pField.y / 2f;
        Vector3[] points = new Vector3[count];

        for (int i = 0; i < count; i++)
        {
            float randomX = Random.Range(-width, width);
            float randomZ = Random.Range(-height, height);
            points[i] = new Vector3(randomX, 0, randomZ);
        }

        return points;
    }
    /// <summary>
    /// Inclusive bounds, matching the rectangle used by GetRandomPoints.
    /// </summary>
    bool IsOnPlayField(Vector3 position)
    {
        var pField = PlayerController.Instance.playField;
        float width = pField.x / 2f;
        float height = pField.y / 2f;

        return position.x >= -width && position.x <= width &&
               position.z >= -height && position.z <= height;
    }
    public void Regen(float amount)
    {
        // amount is a percentage of max health: with maxHealth 200, Regen(5) heals 10.
        _healthController.Heal(_healthController.maxHealth / 100 * amount);
    }
    public static Vector3 BehindPlayer(float distance)
    {
        var ppos = PlayerController.Instance.transform.position;
        var pup = PlayerController.Instance.transform.up;
        // Steps back along the player's local up axis, then clamps to the play field and flattens
        // to y = 0, so the result can be closer than distance near an edge.
        var pos = (ppos - pup * distance);
        var pField = PlayerController.Instance.playField;
        float width = pField.x / 2f;
        float height = pField.y / 2f;
        pos.x = Mathf.Clamp(pos.x, -width, width);
        pos.z = Mathf.Clamp(pos.z, -height, height);
        pos.y = 0;
        Debug.Log(pos + " Player pos: " + ppos);
        return pos;
    }
    private float DistanceToPlayer()
    {
        // Full 3D distance, unlike the angle checks, which ignore height.
        return Vector3.Distance(transform.position, PlayerController.Instance.transform.position);
    }
    
    public BossAttack FindAttackByName(string attackName)
    {
        // Returns null when no attack has that name.
        return _attacks.FirstOrDefault(a => a.attackName == attackName);
    }

}
