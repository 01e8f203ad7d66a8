using System.Collections;
using UnityEngine;
using LanbeRa.Umbracide.SerializableVars;

/// <summary>
/// The player: moves by the Horizontal and Vertical axes inside the play field, strikes on Fire1
/// and takes its stats from the ability board.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;

    public HealthController healthController;

    /// <summary>
    /// Width (x) and depth (y) of the play field, centred on the origin.
    /// </summary>
    public Vector2 playField = new Vector2(30, 20);

    /// <summary>
    /// Percent of max health regained after each wave.
    /// </summary>
    public float healPerWave = 20;

    [SerializeField] private GameObject attackPrefab;

    private float speed;
    private float attackPower;
    private float attackSpeed = 1;
    private float range = 1;
    private float healPower;
    private float attackTimer;

    private void Awake()
    {
        Instance = this;
        healthController = GetComponent<HealthController>();
    }

    private void Update()
    {
        Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        if (move.sqrMagnitude > 0.001f)
        {
            transform.position = ClampToPlayField(transform.position + move.normalized * speed * Time.deltaTime);
            // The player lies flat, its up along its heading.
            transform.rotation = Quaternion.LookRotation(Vector3.down, move);
        }

        attackTimer -= Time.deltaTime;
        if (Input.GetButtonDown("Fire1") && attackTimer <= 0)
        {
            attackTimer = 1 / attackSpeed;
            Projectile.SpawnProjectile(attackPrefab, transform.position + transform.up, Quaternion.LookRotation(transform.up), attackPower, 0, range, gameObject);
        }

        healthController.Heal(healPower * Time.deltaTime);
    }

    /// <summary>
    /// Applies the board's stats; healPower may be stored as an int, so numbers are converted.
    /// </summary>
    public void SetPlayerStats(SDictionary<string, object> stats)
    {
        healthController.SetMaxHealth(System.Convert.ToSingle(stats["maxHealth"]));
        healthController.armour = System.Convert.ToSingle(stats["armor"]);
        speed = System.Convert.ToSingle(stats["speed"]);
        attackPower = System.Convert.ToSingle(stats["attackPower"]);
        attackSpeed = System.Convert.ToSingle(stats["attackSpeed"]);
        range = System.Convert.ToSingle(stats["range"]);
        healPower = System.Convert.ToSingle(stats["healPower"]);
    }

    public Vector3 ClampToPlayField(Vector3 position)
    {
        position.x = Mathf.Clamp(position.x, -playField.x / 2, playField.x / 2);
        position.z = Mathf.Clamp(position.z, -playField.y / 2, playField.y / 2);
        return position;
    }

    /// <summary>
    /// Pushes the player against direction, fading linearly over time, as enemies are pushed.
    /// </summary>
    public void AltForce(Vector3 direction, float force, float time)
    {
        StartCoroutine(AltForce_C(direction, force, time));
    }

    private IEnumerator AltForce_C(Vector3 direction, float force, float time)
    {
        float left = time;
        while (left > 0)
        {
            left -= Time.deltaTime;
            transform.position -= Time.deltaTime * (left / time) * (force / 3) * direction;
            transform.position = ClampToPlayField(transform.position);
            yield return null;
        }
    }
}
