using UnityEngine;

/// <summary>
/// Coins on the ground: the player touching the shard gets its money.
/// </summary>
public class MoneyShard : MonoBehaviour
{
    public int money;

    private void OnTriggerEnter(Collider other)
    {
        if (other.name == "Player")
        {
            Shop.AddMoney(money);
            Destroy(gameObject);
        }
    }
}
