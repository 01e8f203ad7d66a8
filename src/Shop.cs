/*
 * Keeps the player's money and the names of bought items in static fields, so every Shop shares
 * them and DragNDrop can read them. Update refreshes the money text each frame and asks DragNDrop
 * to show or hide the matching buff items. Buy charges the price, records the name, runs the
 * item's onBuy and saves at once. Load restores the list and money, then runs onBuy again for each
 * owned item.
 */
using LanbeRa.Umbracide.SaveLoad;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Shop : SaveableBehaviour<Shop.SaveData>
{
    public List<ShopItem> shopItems;
    [SerializeField]
    private TMP_Text _moneyField;

    public static int Money { get; private set; } = 0;
    public static List<string> purchasedItems = new();

    [System.Serializable]
    public class ShopItem
    {
        public string name;
        public UnityEvent onBuy;
        public int price;
    }

    public class SaveData
    {
        public List<string> items = new();
        public int money;
    }

    public override void PostLoadAwake()
    {
        _moneyField.text = Money.ToString();
    }

    public static void AddMoney(int amount)
    {
        Money += amount;
    }

    public void Update()
    {
        DragNDrop.CheckPurchasedBuffs();
        _moneyField.text = Money.ToString();
    }

    public void Buy(string itemName)
    {
        ShopItem itemToBuy = shopItems.Find(x => x.name == itemName);
        // A purchase needs enough money and a name not yet owned, so Money 50 against price 50
        // passes (0 >= 0) and buying it twice is refused.
        if (Money - itemToBuy.price >= 0 && !purchasedItems.Contains(itemToBuy.name))
        {
            Money -= itemToBuy.price;
            purchasedItems.Add(itemToBuy.name);
            itemToBuy.onBuy.Invoke();
            _moneyField.text = Money.ToString();
            // Saving comes after the money and list have changed, so the file holds the new
            // purchase.
            SaveLoadManager.Find(managerName).Save();
            SoundController.Instance.PlaySound("Pay");
        }
    }

    public override object Save()
    {
        // items holds the static list itself, not a copy.
        return new SaveData()
        {
            items = purchasedItems,
            money = Money
        };
    }

    public override void Load(object data)
    {
        SaveData saveData = (SaveData)data;
        purchasedItems = saveData.items;
        Money = saveData.money;
        if (shopItems.Count > 0)
        {
            foreach (var item in shopItems)
            {
                if (purchasedItems.Contains(item.name))
                {
                    // This reapplies what each earlier purchase unlocked, but money is not charged
                    // again.
                    item.onBuy.Invoke();
                }
            }
        }
    }
}
