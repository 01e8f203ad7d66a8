using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Health of the player, an enemy or the boss. Damage lands only on the other side: the player's
/// damage hurts everything but the player, an enemy's only the player.
/// </summary>
public class HealthController : MonoBehaviour
{
    public enum DamagerType { None, Player, Enemy }

    public float maxHealth = 100;
    public float armour;

    private float health;
    private bool dead;

    public UnityEvent onDead;
    /// <summary>
    /// The amount taken after armour, and the damager (null for damage with no source).
    /// </summary>
    public UnityEvent<float, HealthController> onDamaged;

    public float Health
    {
        get { return health; }
        set { health = Mathf.Clamp(value, 0, maxHealth); }
    }

    private void Awake()
    {
        health = maxHealth;
    }

    /// <summary>
    /// A full bar stays full; otherwise health stays as it is, clamped to the new max.
    /// </summary>
    public void SetMaxHealth(float value)
    {
        bool full = health >= maxHealth;
        maxHealth = value;
        health = full ? value : Mathf.Clamp(health, 0, value);
    }

    public bool DealDamage(GameObject target, float damage)
    {
        DamagerType side = GetComponent<PlayerController>() != null ? DamagerType.Player : DamagerType.Enemy;
        return DealDamage(target, side, damage, this);
    }

    public static bool DealDamage(GameObject target, DamagerType side, float damage)
    {
        return DealDamage(target, side, damage, null);
    }

    /// <summary>
    /// Returns whether the damage landed: on a living HealthController of the other side (None
    /// hurts any). onDead runs once, when health reaches 0.
    /// </summary>
    private static bool DealDamage(GameObject target, DamagerType side, float damage, HealthController damager)
    {
        if (!target.TryGetComponent(out HealthController targetHealth) || targetHealth.dead)
        {
            return false;
        }

        bool isPlayer = target.GetComponent<PlayerController>() != null;
        if ((side == DamagerType.Player && isPlayer) || (side == DamagerType.Enemy && !isPlayer))
        {
            return false;
        }

        float taken = Mathf.Max(0, damage - targetHealth.armour);
        targetHealth.Health -= taken;
        targetHealth.onDamaged.Invoke(taken, damager);
        if (targetHealth.health <= 0 && !targetHealth.dead)
        {
            targetHealth.dead = true;
            targetHealth.onDead.Invoke();
        }
        return true;
    }

    public void Heal(float amount)
    {
        if (dead)
        {
            return;
        }
        Health += amount;
    }
}
