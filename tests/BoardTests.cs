/*
 * Drives the ability board through the stubbed engine and pointer events. Tokens come from a
 * picked-up item or from CreateAbility, are placed by setting their anchored position, and are
 * moved by a button-0 drag or linked by a button-1 drag. The tests cover token moves and links,
 * the nearest-token lookup and the token limit, dropping a token into the void for coins, crafts
 * formed by linked pairs with their stat totals and saved list, and the stat parser and edge
 * counting. Each test begins with Start from the Play base class.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static AbilityController;

/// <summary>The ability board, the void zone, crafts and stats.</summary>
public class BoardTests : Play
{
    AbilityController Board => AbilityController.Instance;

    static StringPair Edge(string a, string b) => new StringPair(a, b, "");

    /// <summary>
    /// Turns a token's anchored position into a screen point by adding (960, 540), so anchored (0,
    /// 0) is screen (960, 540) and anchored (-200, -100) is screen (760, 440).
    /// </summary>
    static Vector2 At(AbilityContainer token) => token.rectTransform.anchoredPosition + new Vector2(960, 540);

    static void Place(AbilityContainer token, float x, float y) => token.rectTransform.anchoredPosition = new Vector2(x, y);

    void OpenBoard() => Click(100, 1040);

    /// <summary>
    /// Reads the label of the scene object named after the stat plus "Stat", so "maxHealth" reads
    /// "maxHealthStat"; values are compared as text, so expected numbers go through float ToString.
    /// </summary>
    string Stat(string name) => scene[name + "Stat"].GetComponent<TMP_Text>().text;

    [Fact]
    public void PickedUpItemBecomesATokenThatDragsLinksAndShowsItsTip()
    {
        Start();
        Item.Spawn("speed", PlayerController.Instance.transform.position);
        Engine.Frames(2);
        Assert.Empty(Item.Items);
        // Two frames after spawning at the player, the item is picked up: no items remain and
        // exactly one token, named speed, exists.
        AbilityContainer a = AbilityContainer.abilityContainers.Single();
        Assert.Equal("speed", a.abilityName);
        AbilityContainer b = Board.CreateAbility("armor"), c = Board.CreateAbility("range"), d = Board.CreateAbility("attackPower");
        OpenBoard();
        Place(b, 300, 0);
        Place(c, 300, 200);
        Place(d, 0, 200);

        // A button-0 drag moves the token: dropping at screen (760, 440) leaves it at anchored
        // (-200, -100), through At's offset.
        Drag(At(a), new Vector2(760, 440), 0);
        Assert.Equal(new Vector2(-200, -100), a.rectTransform.anchoredPosition);

        Output();
        // A button-1 drag from a onto b links them, and both ends hold the same LineRenderer;
        // repeating the same drag removes the link from both tokens.
        Drag(At(a), At(b), 1);
        LineRenderer line = a.connectionDatas.Single().line;
        Assert.Same(line, b.connectionDatas.Single().line);
        Assert.Contains("sound: Connect", Output());
        // Moving a to screen (960, 540), anchored (0, 0), leaves the line's first point at the
        // origin, so that end follows a.
        Drag(At(a), new Vector2(960, 540), 0);
        Assert.Equal(Vector3.zero, line.GetPosition(0));

        Drag(At(a), At(b), 1);
        Assert.Empty(a.connectionDatas);
        Assert.Empty(b.connectionDatas);
        Assert.Contains("sound: Disconect", Output());

        Drag(At(a), At(b), 1);
        Drag(At(a), At(c), 1);
        Output();
        // With a already linked to b and c, a third link from a to d is refused: a keeps two
        // links, d has none and no sound is output.
        Drag(At(a), At(d), 1);
        Assert.Equal(2, a.connectionDatas.Count);
        Assert.Empty(d.connectionDatas);
        Assert.DoesNotContain("sound:", Output());

        // A frame is run after each pointer move so the hover is seen: over d its tip shows, and
        // at (10, 10) it hides.
        Input.SetMousePosition(At(d).x, At(d).y);
        Engine.Frame();
        Assert.True(d.tip.activeSelf);
        Input.SetMousePosition(10, 10);
        Engine.Frame();
        Assert.False(d.tip.activeSelf);
    }

    [Fact]
    public void BoardRules()
    {
        Start();
        AbilityContainer a = Board.CreateAbility("speed"), b = Board.CreateAbility("armor"), c = Board.CreateAbility("nonsense");
        // An unknown ability name still yields a token, here named speed.
        Assert.Equal("speed", c.abilityName);
        Place(a, 0, 0);
        Place(b, 100, 0);
        Place(c, 130, 0);
        // From (90, 0), b is 10 away and c is 40 away, so b is nearest within 120; from (300, 0)
        // every token is at least 170 away, so the result is null.
        Assert.Same(b, a.GetNearest(new Vector2(90, 0), 120));
        Assert.Null(a.GetNearest(new Vector2(300, 0), 120));
        Object.Destroy(b.gameObject);
        // Destroy shows only after a frame; then c, 40 away, is nearest and b has left the token
        // list.
        Engine.Frame();
        Assert.Same(c, a.GetNearest(new Vector2(90, 0), 120));
        Assert.DoesNotContain(b, AbilityContainer.abilityContainers);

        // With an entry for c already in a's list, MakeConnection(c) leaves a with that one entry
        // and gives c none.
        a.connectionDatas.Add(new AbilityContainer.ConnectionData(c, null, true));
        a.MakeConnection(c);
        Assert.Single(a.connectionDatas);
        Assert.Empty(c.connectionDatas);

        // With the limit set to the current token count, another CreateAbility returns null.
        Board.maxAbilityCount = AbilityContainer.abilityContainers.Count;
        Assert.Null(Board.CreateAbility("range"));
    }

    [Fact]
    public void TokenDroppedIntoTheVoidIsDestroyedForCoins()
    {
        Start();
        WaveController.Instance.wave = 7;
        AbilityContainer a = Board.CreateAbility("armor"), b = Board.CreateAbility("range");
        OpenBoard();
        Drag(At(a), At(b), 1);
        Output();
        // At wave 7, dropping the linked armor token at screen (300, 250) destroys it, clears b's
        // link and every line, pays 13 coins and records armor as destroyed.
        Drag(At(a), new Vector2(300, 250), 0);
        Assert.True(a == null);
        Assert.Empty(b.connectionDatas);
        Assert.DoesNotContain(LineControl.Instance.lines, line => line != null);
        Assert.Equal(13, Shop.Money);
        Assert.Equal(new[] { "armor" }, Board.destroyedAbilites);
        Assert.Contains("sound: AbyssDelete", Output());

        // With stepBuff set, a speed token dropped in the same place disappears with no coins and
        // no destroyed entry, while two tokens remain.
        Board.SetShopBuff("stepBuff/bool/true");
        AbilityContainer speed = Board.CreateAbility("speed");
        Drag(At(speed), new Vector2(300, 250), 0);
        Assert.Equal(13, Shop.Money);
        Assert.Equal(2, AbilityContainer.abilityContainers.Count(t => t != null));
        Assert.DoesNotContain(AbilityContainer.abilityContainers, t => t != null && t.abilityName == "speed");
        Assert.Equal(new[] { "armor" }, Board.destroyedAbilites);
    }

    [Fact]
    public void LinkedCraftSetsStatsShowsTheBannerAndIsRememberedAfterRestart()
    {
        Start();
        Board.SetShopBuff("heartBuff/bool/true");
        Board.SetShopBuff("eyeBuff/bool/true");
        AbilityContainer power = Board.CreateAbility("attackPower"), speed = Board.CreateAbility("speed");
        AbilityContainer speed2 = Board.CreateAbility("speed"), power2 = Board.CreateAbility("attackPower");
        Board.CreateAbility("attackPower");
        Output();
        // Two speed-attackPower pairs are linked, one started from each side; the fifth token, a
        // third attackPower, stays unlinked.
        speed2.MakeConnection(power2);
        power.MakeConnection(speed);
        Engine.Frame();

        Assert.Contains("sound: NewCraft", Output());
        Assert.True(scene["Craft_Berserk"].activeSelf);
        Assert.True(Board.newCraftImage.color.a > 0);
        // Two Berserk copies: 10 + 2 x 5 + three tokens x 2, then the eye buff adds range x 10.
        Assert.Equal((10 + 2 * 5 + 3 * 2 + 1.5f * 10).ToString(), Stat("attackPower"));
        // Each Berserk copy adds 0.5 here: attack speed 2 + 1 = 3 and speed 5 + 1 = 6; armour 5
        // shows as 100 x 0.05.
        Assert.Equal((2 + 2 * 0.5f).ToString(), Stat("attackSpeed"));
        Assert.Equal((5 + 2 * 0.5f).ToString(), Stat("speed"));
        Assert.Equal((100 * 0.05f).ToString(), Stat("armor"));
        Assert.Equal(100, PlayerController.Instance.healthController.maxHealth);
        Assert.Equal(5, PlayerController.Instance.healthController.armour);

        // Holding Horizontal at 1 for 30 frames must leave the player near x = 3, to two decimals.
        Input.SetAxis("Horizontal", 1);
        Engine.Frames(30);
        Assert.Equal(3, PlayerController.Instance.transform.position.x, 2);

        // Linking the same pairs again unlinks them before Restart; afterwards the graph is empty,
        // but the Berserk banner still shows and crafts.json holds that one name.
        power.MakeConnection(speed);
        speed2.MakeConnection(power2);
        Restart();
        Assert.Empty(Board.currentGraph);
        Assert.True(scene["Craft_Berserk"].activeSelf);
        Assert.False(scene["Craft_Fortress"].activeSelf);
        Assert.Equal("[\"Craft_Berserk\"]", File.ReadAllText(Path.Combine(data, "crafts.json")));
    }

    [Fact]
    public void StatRules()
    {
        Start();
        // Stat strings are name/type/value: with no value speed stays 5, maxHealth +20 shows 120,
        // a bool true shows True, and attackPower with Simple_Ability and "-" shows 12.
        Board.SetStat("speed/float");
        Board.SetStat("maxHealth/float/20");
        Board.SetStat("healPower/bool/true");
        Board.SetStat("attackPower/Simple_Ability/-");
        Board.DrawStats();
        Assert.Equal("120", Stat("maxHealth"));
        Assert.Equal("5", Stat("speed"));
        Assert.Equal("True", Stat("healPower"));
        Assert.Equal("12", Stat("attackPower"));
        Board.SetShopBuff("heartBuff/bool/true");
        Board.ResetStats();
        // With heartBuff set, the same +20 after ResetStats shows 122 instead of 120.
        Board.SetStat("maxHealth/float/20");
        Board.DrawStats();
        Assert.Equal("122", Stat("maxHealth"));

        AbilityContainer a = Board.CreateAbility("speed"), b = Board.CreateAbility("speed"), c = Board.CreateAbility("armor");
        a.MakeConnection(b);
        b.MakeConnection(c);
        // Links speed-speed and speed-armor give two edges, exactly one of them equal to the pair
        // (armor, speed).
        Board.GetCurrentGraph();
        Assert.Equal(2, Board.currentGraph.Count);
        Assert.Equal(1, Board.currentGraph.Count(e => e.Equals(Edge("armor", "speed"))));

        var sequence = new List<StringPair> { Edge("A", "B"), Edge("A", "B"), Edge("B", "C") };
        // Pattern counts in the sequence: (A,B) twice, (A,B) then (B,C) once, an absent edge zero
        // and an empty pattern zero.
        Assert.Equal(2, Board.CountOccurrences(new List<StringPair> { Edge("A", "B") }, sequence));
        Assert.Equal(1, Board.CountOccurrences(new List<StringPair> { Edge("A", "B"), Edge("B", "C") }, sequence));
        Assert.Equal(0, Board.CountOccurrences(new List<StringPair> { Edge("C", "D") }, sequence));
        Assert.Equal(0, Board.CountOccurrences(new List<StringPair>(), sequence));
    }
}
