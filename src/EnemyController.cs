/*
 * Controls one enemy from spawn to death. On Start it computes FinalStats from base stats,
 * per-wave scaling and an optional shop buff, passes health and armour to the HealthController,
 * and increments the static live-enemy count. Only after that does it fire _onInitialize. The
 * public MOVE_, ATTACK_, DEAD_ and HELP_ methods start coroutines that can be hooked to the
 * UnityEvents. Movement loops only set _canAttack, and the attack-timer coroutine turns that flag
 * into _attackEvent at most once per cooldown. Knockback coroutines share _stopMoving, which
 * pauses every movement loop while they run.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// Serves both as absolute starting values (_startStats) and as per-wave increments
    /// (_waveScalings); money is the coin value of the dropped shard.
    /// </summary>
    [System.Serializable]
    public class StatsData
    {
        public float maxHealth;
        public float speed;
        public float attackSpeed;
        public float damage;
        public float range;
        public float armour;
        public int money;
    }

#pragma warning disable 0649

    [SerializeField] private StatsData _startStats;
    /// <summary>
    /// Multiplied by the current wave number and added to _startStats in Initialize.
    /// </summary>
    [SerializeField] private StatsData _waveScalings;

    [SerializeField, Tooltip("Make sure you add methods for moving, stopping, and attacking")] private UnityEvent _onInitialize;
    /// <summary>
    /// Invoked only by HELP_AttackTimer_C, after a movement loop has set _canAttack and the
    /// cooldown has run out.
    /// </summary>
    [SerializeField] private UnityEvent _attackEvent;
    [SerializeField] private UnityEvent _onCollision;
    [SerializeField] private GameObject _onDeadEffect;

    [Header("Move vars")]
    [SerializeField] private float _angularSpeed = 1;
    /// <summary>
    /// Degrees per second for RotateTowards, before any angularMod scaling.
    /// </summary>
    [SerializeField] private float _lookSpeed = 1;
    /// <summary>
    /// Radius of the circle around the player used both for random destinations and for the orbit.
    /// </summary>
    [SerializeField] private float _moveRadius = 10;
    [SerializeField, Tooltip("Minimum of radius between target point and transform.position")] private float _minDestinationRadius = 0.2f;
    [SerializeField, Tooltip("Maximum force, that can added by distance between player and enemy. Works with move around")] private float _maxDistanceForce = 3;
    /// <summary>
    /// Seconds MOVE_RandomAround spends turning toward the player after reaching each destination.
    /// </summary>
    [SerializeField] private float _rotateToPlayerTime = 1;

    [Header("Attack vars")]
    [SerializeField] private float _attackDelay = 0.2f;
    [SerializeField] private float _attackRadius = 1.5f;
    /// <summary>
    /// Full width of the facing cone; CanSeePlayer compares against half of it, so 90 allows 45
    /// degrees to either side.
    /// </summary>
    [SerializeField, Range(0, 360)] private float _attackAngle = 90;
    [SerializeField] private float _attackAltForce = 1;
    [SerializeField] private float _attackAltTime = 1;
    [SerializeField] private float _pushForce = 5;
    [SerializeField] private float _pusTime = 0.1f;

    [Header("Health vars")]
    [SerializeField] private float _hurtAltForce = 10;
    [SerializeField] private float _hurtAltTime = 0.1f;

    [SerializeField] private  float _projecileSpawnOffest = 0.5f;
    [Header("Projectile vars")]
    [SerializeField] private GameObject[] _projectiles;
#pragma warning restore 0649

    /// <summary>
    /// Static, so one value is added to the loot roll of every enemy; it changes through
    /// HELP_ChangeGlobalDropChance.
    /// </summary>
    public static int GlobalAddDropChance;

    [HideInInspector] public StatsData FinalStats { get; private set; } = new StatsData();

    private HealthController _healthController;
    private Animator _bodyAnimator;

    /// <summary>
    /// Set while a knockback coroutine runs; every movement loop waits on it each frame.
    /// </summary>
    private bool _stopMoving;
    /// <summary>
    /// Armed by movement loops and cleared by the attack timer when it fires _attackEvent.
    /// </summary>
    private bool _canAttack;

    /// <summary>
    /// Remaining cooldown in seconds, held between 0 and 1 / attackSpeed.
    /// </summary>
    private float _attackTimer;
    /// <summary>
    /// Cooldown for ATTACK_JustDamage, counted down by JustDamage_C.
    /// </summary>
    private float _justDamageTimer;

    /// <summary>
    /// Becomes true only after stats are applied and _onInitialize has returned.
    /// </summary>
    [HideInInspector] public bool Initializated { get; private set; }

    private void Initialize()
    {
        _healthController = GetComponent<HealthController>();
        _bodyAnimator = GetComponent<Animator>();

        // WaveController.Instance and AbilityController.Instance must already exist when Start
        // runs.
        int wave = WaveController.Instance.wave;
        StatsData buffStats = new StatsData();
        // When the shop buff is on, each destroyed ability entry adds 5 to its matching stat. For
        // example, two "speed" entries give +10 speed. Note that "attackPower" feeds damage and
        // "armor" feeds armour, and money gets no buff.
        if ((bool)AbilityController.Instance.shopBuffs["stepBuff"])
        {
            buffStats.maxHealth = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "maxHealth");
            buffStats.speed = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "speed");
            buffStats.attackSpeed = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "attackSpeed");
            buffStats.damage = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "attackPower");
            buffStats.range = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "range");
            buffStats.armour = 5 * AbilityController.Instance.destroyedAbilites.Count(x => x == "armor");
        }
        

        // For example, a base of 20, a scaling of 5 and wave 3 with no buff give 20 + 15 = 35 max
        // health.
        FinalStats.maxHealth = _startStats.maxHealth + (_waveScalings.maxHealth * wave) + buffStats.maxHealth;
        FinalStats.speed = _startStats.speed + (_waveScalings.speed * wave) + buffStats.speed;
        FinalStats.attackSpeed = _startStats.attackSpeed + (_waveScalings.attackSpeed * wave) + buffStats.attackSpeed;
        FinalStats.damage = _startStats.damage + (_waveScalings.damage * wave) + buffStats.damage;
        FinalStats.range = _startStats.range + (_waveScalings.range * wave) + buffStats.range;
        FinalStats.armour = _startStats.armour + (_waveScalings.armour * wave) + buffStats.armour;
        FinalStats.money = _startStats.money + (_waveScalings.money * wave);

        _healthController.SetMaxHealth(FinalStats.maxHealth);
        _healthController.armour = FinalStats.armour;
        // This is the only increment of the live-enemy count; OnDestroy decrements it, and
        // WaveController waits for it to reach zero.
        count++;

        // Fired after the stats are applied, so the handlers it starts read final values.
        _onInitialize.Invoke();

        Initializated = true;
    }

    private void Start()
    {
        Initialize();
    }

    private void OnDestroy()
    {
        count--;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Matches the player by GameObject name only.
        if (object.Equals(other.name, "Player"))
        {
            _onCollision.Invoke();
        }
    }
    
    //MOVE
    public void MOVE_StraightToPlayer()
    {
        // Runs forever, until the object is destroyed or its coroutines are stopped.
        StartCoroutine(MOVE_StraightToPlayer_C());

        IEnumerator MOVE_StraightToPlayer_C()
        {
            while (true)
            {
                yield return new WaitWhile(() => _stopMoving);

                // Steps along the current facing rather than straight at the player, so the
                // gradual rotation below makes the path curve.
                transform.position += FinalStats.speed * Time.deltaTime * transform.forward;
                
                RotateTowards(PlayerController.Instance.transform.position);

                // This only arms the attack; HELP_AttackTimer_C fires it. Without that coroutine
                // running, no attack happens.
                if (!_canAttack && _attackTimer <= 0 && DistanceToPlayer() <= _attackRadius)
                {
                    _canAttack = true;
                }

                yield return null;
            }
        }
    }

    public void MOVE_RandomAround()
    {
        StartCoroutine(MOVE_RandomAround_C());

        IEnumerator MOVE_RandomAround_C()
        {
            while (true)
            {
                yield return new WaitWhile(() => _stopMoving);

                _bodyAnimator.SetFloat("Speed", FinalStats.speed / _startStats.speed);

                // Each cycle picks a destination, walks to it, turns toward the player, decides
                // whether to attack, then waits.
                Vector3 destination = RandomPointAroundPlayer();
                float distance = Vector3.Distance(destination, transform.position);

                while (distance > _minDestinationRadius)
                {
                    yield return new WaitWhile(() => _stopMoving);

                    distance = Vector3.Distance(destination, transform.position);

                    // Slows the enemy inside the last unit of distance; at 0.5 units it moves at
                    // half speed.
                    float ForceMod = Mathf.Clamp01(distance);
                    transform.position += ForceMod * FinalStats.speed * Time.deltaTime * transform.forward;

                    // Turn rate is scaled by speed, so faster enemies also steer faster toward the
                    // destination.
                    RotateTowards(destination, FinalStats.speed);

                    yield return null;
                }

                float timer = _rotateToPlayerTime;

                _bodyAnimator.SetFloat("Speed", 0);

                while (timer > 0)
                {
                    yield return new WaitWhile(() => _stopMoving);

                    timer -= Time.deltaTime;

                    RotateTowards(PlayerController.Instance.transform.position);

                    yield return null;
                }

                // Only the facing cone is checked here, not distance, before arming an attack.
                _canAttack = CanSeePlayer();

                // When attacking, the wait is cooldown plus wind-up: attackSpeed 2 and delay 0.2
                // give 0.5 + 0.2 = 0.7 seconds.
                yield return new WaitForSeconds(_canAttack ? (1 / FinalStats.attackSpeed) + _attackDelay : _attackDelay);
            }
        }
    }

    public void MOVE_AroundPlayer()
    {
        StartCoroutine(MOVE_AroundPlayer_C());

        IEnumerator MOVE_AroundPlayer_C()
        {
            while (true)
            {
                yield return new WaitWhile(() => _stopMoving);

                SmoothOrbitMove();
                RotateTowards(PlayerController.Instance.transform.position);

                // Unlike the straight move, this also needs the player inside the facing cone.
                if (!_canAttack && _attackTimer <= 0 && DistanceToPlayer() <= _attackRadius && CanSeePlayer())
                {
                    _canAttack = true;
                }

                yield return null;
            }
        }
    }

    //ATTACK
    public void ATTACK_Melee()
    {
        StartCoroutine(ATTACK_Melee_C());
    }

    /// <summary>
    /// Range and cone are re-checked after the wind-up, so a player who moves away in time takes no
    /// damage. The recoil is applied either way.
    /// </summary>
    public IEnumerator ATTACK_Melee_C()
    {
        yield return new WaitForSeconds(_attackDelay);


        if (DistanceToPlayer() <= _attackRadius && CanSeePlayer())
        {
            // Damage goes through this enemy's own HealthController, with the player as the target
            // object.
            _healthController.DealDamage(PlayerController.Instance.gameObject, FinalStats.damage);
        }

        HELP_AltForce(_attackAltForce, _attackAltTime);
    }

    public void ATTACK_Disance(int id)
    {
        StartCoroutine(ATTACK_Disance_C(id));
    }

    public IEnumerator ATTACK_Disance_C(int id)
    {
        yield return new WaitForSeconds(_attackDelay);

        // The id selects a prefab in _projectiles. The projectile receives this enemy's damage,
        // speed and range, and this GameObject as owner.
        Projectile.SpawnProjectile(_projectiles[id], transform.position + transform.forward * _projecileSpawnOffest, transform.rotation, FinalStats.damage, FinalStats.speed, FinalStats.range, gameObject);

        HELP_AltForce(_attackAltForce, _attackAltTime);
    }



    public void ATTACK_JustDamage()
    {
        // Repeated calls within 0.5 seconds are ignored.
        if (_justDamageTimer > 0)
        {
            return;
        }

        _justDamageTimer = 0.5f;

        StartCoroutine(JustDamage_C());

        _healthController.DealDamage(PlayerController.Instance.gameObject, FinalStats.damage);
    }


    //DEAD
    public void DEAD_Destroy()
    {
        //spawn effect
        HELP_PlaySound("enemy_gets_killed");
        // The effect is spawned before Destroy, and destroying the object triggers OnDestroy,
        // which lowers the live count.
        Instantiate(_onDeadEffect, transform.position, transform.rotation);
        Destroy(gameObject);
    }

    [Header("Drop vars")]
    [SerializeField, Range(0,100)] private int dropChance;
    public static GameObject moneyShard;
    /// <summary>
    /// Static pity value shared by all enemies; it rises on misses and drops by 100 on hits.
    /// </summary>
    public static int dopChance;
    
    public static int count;
    public void DEAD_TryDropLoot()
    {
        
        // Random.Range with int bounds excludes the upper bound, so the roll is 0 to 100. With
        // dropChance 20 and no bonuses, 21 of 101 rolls hit. A miss adds 20, so the next roll of a
        // similar enemy succeeds on 0 to 40.
        if (Random.Range(0,101) <= dropChance + dopChance + GlobalAddDropChance)
        {
            // Subtracting 100 can leave the pity value negative, which lowers later chances.
            dopChance -= 100;
            Item.Spawn(transform.position);
        }
        else
        {
            dopChance += dropChance;
        }
    }
    public void DEAD_DropMoney()
    {
        if (FinalStats.money <= 0)
        {
            return;
        }
        
        // Loaded from Resources once and then cached in the static field for all enemies.
        if (moneyShard == null)
        {
            moneyShard = Resources.Load<GameObject>("MoneyShard");
        }

        var shard = Instantiate(moneyShard, transform.position, Quaternion.identity);
        // One shard carries the whole money value.
        shard.GetComponent<MoneyShard>().money = FinalStats.money;
    }

    //HELP
    private void RotateTowards(Vector3 targetPosition, float angularMod = 1)
    {
        Vector3 lookDirection = targetPosition - transform.position;
        // Zeroing Y limits rotation to yaw.
        lookDirection.y = 0;

        // Skips near-zero directions, for which LookRotation has no meaningful result.
        if (lookDirection.sqrMagnitude < 0.001f)
        {
            return;
        }

        Quaternion targetRotation = Quaternion.LookRotation(lookDirection);
        // Turns at most _lookSpeed * angularMod * deltaTime degrees this frame.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, _lookSpeed * angularMod * Time.deltaTime);

    }

    private Vector3 RandomPointAroundPlayer()
    {
        Transform player = PlayerController.Instance.transform;
        Vector2 fieldSize = PlayerController.Instance.playField;

        float randomAngle = Random.Range(0f, 360f);

        // Picks a point on a circle of _moveRadius around the player.
        Vector3 randomOffset = new Vector3(Mathf.Cos(randomAngle * Mathf.Deg2Rad) * _moveRadius, 0, Mathf.Sin(randomAngle * Mathf.Deg2Rad) * _moveRadius);

        Vector3 targetPosition = player.position + randomOffset;

        float halfFieldWidth = fieldSize.x * 0.5f;
        float halfFieldHeight = fieldSize.y * 0.5f;

        // Wraps the point into a field centred on the world origin instead of clamping it. With a
        // width of 20 and x = 13, Repeat(23, 20) = 3, giving x = -7 on the opposite side.
        targetPosition.x = Mathf.Repeat(targetPosition.x + halfFieldWidth, fieldSize.x) - halfFieldWidth;
        targetPosition.z = Mathf.Repeat(targetPosition.z + halfFieldHeight, fieldSize.y) - halfFieldHeight;

        // Keeps the enemy's own height so movement stays horizontal.
        targetPosition.y = transform.position.y;

        return targetPosition;
    }

    public void HELP_StartAttackTimer()
    {
        StartCoroutine(HELP_AttackTimer_C());
    }

    private IEnumerator HELP_AttackTimer_C()
    {
        while (true)
        {
            // Fires at most once per cooldown, then resets the timer to a full period.
            if (_canAttack && _attackTimer <= 0)
            {
                _attackEvent.Invoke();
                _canAttack = false;
                _attackTimer = 1 / FinalStats.attackSpeed;
            }

            _attackTimer -= Time.deltaTime;
            // The clamp keeps the timer from going negative while no attack is armed.
            _attackTimer = System.Math.Clamp(_attackTimer, 0, 1 / FinalStats.attackSpeed);

            yield return null;
        }
    }

    private IEnumerator JustDamage_C()
    {
        while (_justDamageTimer > 0)
        {
            _justDamageTimer -= Time.deltaTime;
            yield return null;
        }
    }

    private float DistanceToPlayer()
    {
        return Vector3.Distance(transform.position, PlayerController.Instance.transform.position);
    }

    private float currentAngle = 0;
    private bool clockwise;
    private bool orbitMoveInitialized;
    /// <summary>
    /// Each frame the orbit angle advances, a target on the circle around the player is computed,
    /// and the enemy moves toward it. Its step is scaled by its distance to that target, clamped
    /// from 1 to _maxDistanceForce, so an enemy far off the circle catches up up to that many times
    /// faster.
    /// </summary>
    private void SmoothOrbitMove()
    {
        if (!orbitMoveInitialized)
        {
            InitializeOrbitMove();
        }

        Vector3 center = PlayerController.Instance.transform.position;
        // Degrees this frame: linear speed divided by radius gives rad/s, which is converted to
        // degrees.
        float angleStep = (_angularSpeed / _moveRadius) * Mathf.Rad2Deg * Time.deltaTime;
        currentAngle += clockwise ? -angleStep : angleStep;

        // Sin goes to x and Cos to z, so angle 0 is on the player's +Z side.
        Vector3 targetPosition = center + new Vector3(Mathf.Sin(currentAngle * Mathf.Deg2Rad) * _moveRadius, 0, Mathf.Cos(currentAngle * Mathf.Deg2Rad) * _moveRadius);
        targetPosition.y = transform.position.y;

        float distance = Mathf.Clamp(Vector3.Distance(transform.position, targetPosition), 1, _maxDistanceForce);
        float moveSpeed = Time.deltaTime * distance * FinalStats.speed; 

        transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed);
    }

    /// <summary>
    /// Start angle and direction are chosen once per enemy, on the first orbit step.
    /// </summary>
    private void InitializeOrbitMove()
    {
        currentAngle = Random.Range(0f, 360f);
        clockwise = Random.value > 0.5f;
        orbitMoveInitialized = true;
    }

    /// <summary>
    /// Recoil after an attack pushes the enemy backward from its facing, because HELP_AltForce_C
    /// subtracts the direction.
    /// </summary>
    public void HELP_AltForce(float force = 10, float forceTime = 0.5f)
    {
        StartCoroutine(HELP_AltForce_C(transform.forward, force, forceTime));
    }

    /// <summary>
    /// While this runs, _stopMoving pauses movement. If two knockbacks overlap, the first to finish
    /// clears the flag while the other still pushes.
    /// </summary>
    private IEnumerator HELP_AltForce_C(Vector3 direction, float altForce, float altTime)
    {
        _stopMoving = true;

        float time = altTime;

        while (time > 0)
        {
            time -= Time.deltaTime;
            // The push fades linearly with time / altTime. Force 10 over 0.1 seconds moves the
            // enemy about (10 / 3) * 0.1 * 0.5 ≈ 0.17 units.
            transform.position -= Time.deltaTime * (time / altTime) * (altForce / 3) * direction;
            // Each step is clamped so knockback cannot leave the play field.
            transform.position = PlayerController.Instance.ClampToPlayField(transform.position);
            yield return null;
        }

        _stopMoving = false;
    }

    /// <summary>
    /// Hurt knockback: the direction points at the player and is subtracted, so the enemy moves
    /// away from the player.
    /// </summary>
    public void HELP_AltForce()
    {
        StartCoroutine(HELP_AltForce_C(GetDirectionToPlayer(), _hurtAltForce, _hurtAltTime));
    }

    public void HELP_PlayAttackAnimation()
    {
        _bodyAnimator.SetTrigger("Attack");
    }

    public void HELP_PlaySound(string name)
    {
        SoundController.Instance.PlaySound(name);
    }

    public void HELP_CloseRangePush()
    {
        // The direction points from the player toward this enemy; how it moves the player is up to
        // PlayerController.AltForce.
        Vector3 direction = (transform.position - PlayerController.Instance.transform.position).normalized;
        PlayerController.Instance.AltForce(direction, _pushForce, _pusTime);
    }

    private bool CanSeePlayer()
    {
        Vector3 toTarget = PlayerController.Instance.transform.position - transform.position;
        toTarget.y = 0;

        // Vector3.Angle gives 0 to 180 degrees; only the target vector is flattened, not
        // transform.forward.
        float angle = Vector3.Angle(transform.forward, toTarget);
        return angle <= _attackAngle * 0.5f;
        
    }

    private Vector3 GetDirectionToPlayer()
    {
        Vector3 direction = (PlayerController.Instance.transform.position - transform.position).normalized;
        // Y is zeroed after normalizing, so the result is shorter than 1 when heights differ.
        direction.y = 0;

        return direction;
    }

    public void HELP_ChangeGlobalDropChance(int amount)
    {
        GlobalAddDropChance += amount;
    }
}
