/*
 * Moves the object along its forward axis each frame and destroys it when its lifetime runs out.
 * Trigger contacts deal damage once per collider: through the parent's HealthController when a
 * parent with one is set, otherwise through the static HealthController call with damagerType. A
 * successful hit fires onHit and, if destroyOnFirstHit is set, spawns onDead and destroys the
 * projectile. SpawnProjectile instantiates a prefab and sets its damage, speed, owner, size and
 * damage type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
public class Projectile : MonoBehaviour
{
    public float speed = 1f;
    public float damage = 1f;
    /// <summary>
    /// Seconds of life left, counted down in Update.
    /// </summary>
    public float time = 10f;

    public bool justEffect; //no damage
    public HealthController.DamagerType damagerType;

    public List<Collider> touched = new List<Collider>();

    public bool destroyOnFirstHit;
    public GameObject onDead;

    [HideInInspector]
    public GameObject parent;


    public bool playSound;

    public UnityEvent onHit;

    private void Update()
    {
        transform.position += transform.forward * Time.deltaTime * speed;


        time -= Time.deltaTime;

        if (time < 0)
            Destroy(gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (justEffect) return;

        // Remembering each collider stops a target that lingers or re-enters from being damaged
        // again.
        if (touched.Contains(other)) return;

        touched.Add(other);

        // The clip is looked up by this GameObject's name, so the audio dictionary key must match
        // that name exactly.
        if(playSound)
            SoundController.Instance.PlaySound(name);

        if (parent != null && parent.TryGetComponent(out HealthController parentHealth))
        {
            Debug.Log("Deal damage to: " + other.name);
            
            if(parentHealth.DealDamage(other.gameObject, damage))
            {
                onHit.Invoke();
                
                if (destroyOnFirstHit)
                {
                    SpawnOnDead();

                    Destroy(gameObject);
                }
            }
        }
        else
        {
            if (HealthController.DealDamage(other.gameObject, damagerType, damage))
            {
                onHit.Invoke();
                
                if (destroyOnFirstHit)
                {
                    SpawnOnDead();

                    Destroy(gameObject);
                }
            }
        }

        Debug.Log(name + " hitted: " + other.name);
    }

    void SpawnOnDead()
    {
        if (onDead == null)
            return;

        Instantiate(onDead, transform.position, transform.rotation);
    }

    public static Projectile SpawnProjectile(GameObject projectileObj , Vector3 position, Quaternion rotation, float damage, float speed, float range, GameObject parent, HealthController.DamagerType damagerType = HealthController.DamagerType.None)
    {
        Projectile projectile = Instantiate(projectileObj, position, rotation).GetComponent<Projectile>();

        projectile.damage = damage;
        projectile.speed = speed;
        projectile.parent = parent;

        // Range scales the object, not its lifetime: range 2 doubles each axis of the prefab's
        // scale and so enlarges its collider.
        projectile.transform.localScale *= range;

        projectile.damagerType = damagerType;

        return projectile;
    }
}
