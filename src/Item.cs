using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loot on the ground: the player touching it gets its token on the ability board.
/// </summary>
public class Item : MonoBehaviour
{
    public static List<Item> Items = new List<Item>();

    public string abilityName;

    private void Awake()
    {
        Items.Add(this);
    }

    private void OnDestroy()
    {
        Items.Remove(this);
    }

    /// <summary>
    /// The item stays when the board is full.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Player" && AbilityController.Instance.CreateAbility(abilityName) != null)
        {
            Destroy(gameObject);
        }
    }

    public static void Spawn(string abilityName, Vector3 position)
    {
        GameObject item = Instantiate(Resources.Load<GameObject>("Item"), position, Quaternion.identity);
        item.GetComponent<Item>().abilityName = abilityName;
    }

    /// <summary>
    /// A random token name from the same Resources folder that CreateAbility falls back to.
    /// </summary>
    public static void Spawn(Vector3 position)
    {
        GameObject[] abilities = Resources.LoadAll<GameObject>("Abilites");
        Spawn(abilities[Random.Range(0, abilities.Length)].GetComponent<AbilityContainer>().abilityName, position);
    }

    public static void DestroyAll()
    {
        foreach (Item item in Items)
        {
            Destroy(item.gameObject);
        }
        Items.Clear();
    }
}
