/*
 * Checks the game save and the shop save across restarts on the shared data folder. The first test
 * fills each saved area (tokens with their link and position, a floor item, health, ability cap,
 * wave, money and a purchase), then Restart quits, which saves, and the next start loads it all
 * back. SaveRules drives SaveLoadManager directly: when Save writes nothing, how a subscriber
 * replaces a section, what GetSavedData returns, and how loads keep a saved health below a raised
 * maximum.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Saving on quit and each wave's end, loading at the next start.</summary>
public class SaveTests : Play
{
    string GameFile => Path.Combine(data, "saves", "save001.json");

    [Fact]
    public void QuittingSavesTheRunAndTheNextStartRestoresIt()
    {
        Start();
        // A fresh data folder has no save, so only New Game is offered.
        Assert.False(scene["ContinueButton"].activeSelf);
        Assert.True(scene["NewGameButton"].activeSelf);
        AbilityContainer a = AbilityController.Instance.CreateAbility("armor"), b = AbilityController.Instance.CreateAbility("range");
        a.rectTransform.anchoredPosition = new Vector2(-50, 20);
        a.MakeConnection(b);
        Item.Spawn("range", new Vector3(5, 0, 5));
        PlayerController.Instance.healthController.Health = 60;
        AbilityController.Instance.maxAbilityCount = 12;
        WaveController.Instance.wave = 3;
        Shop.AddMoney(50);
        // Buys the item at (760, 740): 50 - 20 = 30. The shop file exists at once, before any
        // quit.
        Click(280, 1040);
        Click(760, 740);
        Assert.Equal(30, Shop.Money);
        Assert.True(File.Exists(Path.Combine(data, "saves", "shop.json")));

        Restart();
        Assert.True(scene["ContinueButton"].activeSelf);
        Assert.False(scene["NewGameButton"].activeSelf);
        AbilityContainer armor = AbilityContainer.abilityContainers.Single(t => t.abilityName == "armor");
        Assert.Equal(new Vector2(-50, 20), armor.rectTransform.anchoredPosition);
        Assert.Equal("range", armor.connectionDatas.Single().pair.abilityName);
        // Two tokens were created, so the restored last ID is 2.
        Assert.Equal(2, AbilityContainer.lastID);
        Assert.Equal(new Vector3(5, 0, 5), Item.Items.Single().transform.position);
        Assert.Equal("range", Item.Items.Single().abilityName);
        Assert.Equal(60, PlayerController.Instance.healthController.Health, 3);
        Assert.Equal(12, AbilityController.Instance.maxAbilityCount);
        Assert.Equal(3, WaveController.Instance.wave);
        Assert.Equal(30, Shop.Money);
        Assert.Equal(new[] { "stepBuff" }, Shop.purchasedItems);
        Assert.True((bool)AbilityController.Instance.shopBuffs["stepBuff"]);
    }

    [Fact]
    public void SaveRules()
    {
        Start();
        SaveLoadManager manager = SaveLoadManager.Find("SaveLoad_Game");
        // Save writes no file while any enemy is counted or while dontSave is set.
        EnemyController.count = 1;
        manager.Save();
        Assert.False(File.Exists(GameFile));
        EnemyController.count = 0;
        manager.dontSave = true;
        manager.Save();
        Assert.False(File.Exists(GameFile));
        manager.dontSave = false;

        // A subscriber under an existing key replaces that section's saved value.
        manager.Subscribe("AbilityController", () => "replaced");
        manager.Save();
        Assert.Contains("\"AbilityController\":\"replaced\"", File.ReadAllText(GameFile));
        // GetSavedData returns null for an unknown key, and for any key while dontSave is set.
        Assert.Null(manager.GetSavedData<string>("missing"));
        manager.dontSave = true;
        Assert.Null(manager.GetSavedData<string>("AbilityController"));
        manager.dontSave = false;

        // After DeleteSave, the next Save does not recreate the file.
        manager.DeleteSave();
        Assert.False(File.Exists(GameFile));
        manager.Save();
        Assert.False(File.Exists(GameFile));

        manager.Subscribe("AbilityController", () => "replaced");
        // Any blocker returning true stops the save.
        manager.AddBlocker(() => true);
        manager.Save();
        Assert.False(File.Exists(GameFile));

        // A saved health below max stays through the loads that raise max health; the Fortress regenerates a little.
        Restart();
        // Buys the item at (560, 740) with exactly 30, then links armor to maxHealth. The test
        // expects max health 132 from these.
        Shop.AddMoney(30);
        Click(280, 1040);
        Click(560, 740);
        AbilityController.Instance.CreateAbility("armor").MakeConnection(AbilityController.Instance.CreateAbility("maxHealth"));
        HealthController health = PlayerController.Instance.healthController;
        Assert.Equal(132, health.maxHealth);
        health.Health = 66;
        // Each restart saves and loads again, so the range is checked after both restarts to catch
        // drift that builds over loads.
        for (int i = 0; i < 2; i++)
        {
            Restart();
            Assert.InRange(PlayerController.Instance.healthController.Health, 66, 66.5f);
        }
    }
}
