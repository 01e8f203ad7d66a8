/*
 * Covers the shop and its buff items, audio settings and music fades, the keeper's eyes and token
 * tips, a few triggers and timers, and SerializableDicitionary. Purchases are made by clicks on
 * the shop canvas, opened at (280, 1040). They take money, write shop.json at once and are
 * replayed at the next start. Buff items are DragNDrop objects held by named holders, moved either
 * by mouse drags or by TryMoveToHolder.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Shop, buff inventory, sound settings, music, cosmetics, triggers and the float map.</summary>
public class ShopTests : Play
{
    /// <summary>
    /// Holders and the items they hold both carry DragNDrop, so this helper looks up either by
    /// scene name.
    /// </summary>
    static DragNDrop Buff(Scene scene, string name) => scene[name].GetComponent<DragNDrop>();

    [Fact]
    public void BuyingTakesThePriceOnceRunsTheBuffAndIsReplayedAtTheNextStart()
    {
        Start();
        // With 50 money, the item at (360, 740) costs 30, leaving 20.
        Shop.AddMoney(50);
        Click(280, 1040);
        Assert.False(scene["eyeBuff"].activeSelf);
        Output();
        Click(360, 740);
        Assert.Equal(20, Shop.Money);
        Assert.True((bool)AbilityController.Instance.shopBuffs["eyeBuff"]);
        // After this purchase the attack power stat reads 25.
        Assert.Equal("25", scene["attackPowerStat"].GetComponent<TMP_Text>().text);
        Assert.Contains("sound: Pay", Output());
        Assert.Contains("\"money\":20", File.ReadAllText(Path.Combine(data, "saves", "shop.json")));
        Assert.True(scene["eyeBuff"].activeSelf);
        Assert.False(scene["heartBuff"].activeSelf);
        // A second click on a bought item is refused. The item at (560, 740) costs more than the
        // 20 left, so money, the buff flag and the sound log all stay unchanged.
        Click(360, 740);
        Click(560, 740);
        Assert.Equal(20, Shop.Money);
        Assert.False((bool)AbilityController.Instance.shopBuffs["heartBuff"]);
        Assert.DoesNotContain("sound: Pay", Output());

        // The restart replays the saved purchase, restoring both the buff and the stat text.
        Restart();
        Assert.Equal(20, Shop.Money);
        Assert.True((bool)AbilityController.Instance.shopBuffs["eyeBuff"]);
        Assert.Equal("25", scene["attackPowerStat"].GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void BuffItemsSnapToHoldersAndDragBetweenThem()
    {
        Start();
        // Purchases added straight to the list are placed into bag slots in list order when the
        // shop opens.
        Shop.purchasedItems.AddRange(new[] { "eyeBuff", "heartBuff" });
        Click(280, 1040);
        DragNDrop eye = Buff(scene, "eyeBuff"), heart = Buff(scene, "heartBuff");
        Assert.Same(Buff(scene, "BagSlot1"), eye.CurrentHolder);
        Assert.Same(eye, Buff(scene, "BagSlot1").HeldItem);
        Assert.Same(Buff(scene, "BagSlot2"), heart.CurrentHolder);

        Output();
        // Drops the eye buff on the first active slot. It snaps to the holder's position.
        Drag(new Vector2(860, 290), new Vector2(460, 290), 0);
        Assert.Same(Buff(scene, "ActiveSlot1"), eye.CurrentHolder);
        Assert.Equal(new Vector3(460, 290, 0), eye.transform.position);
        string sounds = Output();
        // The pick-up sound comes before the activation sound.
        Assert.True(sounds.IndexOf("sound: SelectItem") < sounds.IndexOf("sound: activateBuff"));
        // Dropping on empty space sends the item back to its bag slot, with disableBuff logged
        // before dropBuff.
        Drag(new Vector2(460, 290), new Vector2(900, 600), 0);
        Assert.Same(Buff(scene, "BagSlot1"), eye.CurrentHolder);
        sounds = Output();
        Assert.True(sounds.IndexOf("sound: disableBuff") < sounds.IndexOf("sound: dropBuff"));

        // Leaves a drag open: the item has no holder while held. Closing the canvases returns it
        // to its slot and restores raycast blocking before the button is released.
        Input.SetMousePosition(1060, 290);
        Input.SetMouseButton(0, true);
        Engine.Frame();
        Input.SetMousePosition(1000, 500);
        Engine.Frame();
        Assert.Null(heart.CurrentHolder);
        UICanvasController.Instance.DisableCanvases();
        Assert.Same(Buff(scene, "BagSlot2"), heart.CurrentHolder);
        Assert.True(heart.GetComponent<CanvasGroup>().blocksRaycasts);
        Input.SetMouseButton(0, false);
        Engine.Frame();

        // Refused cases: a holder moved as if it were an item, a null target, an item as target,
        // and a holder that is already filled.
        Assert.False(Buff(scene, "BagSlot3").TryMoveToHolder(Buff(scene, "BagSlot4")));
        Assert.False(eye.TryMoveToHolder(null));
        Assert.False(eye.TryMoveToHolder(heart));
        Assert.False(eye.TryMoveToHolder(Buff(scene, "BagSlot2")));
        // A move to a free holder succeeds and empties the old one.
        Assert.True(eye.TryMoveToHolder(Buff(scene, "ActiveSlot2")));
        Assert.Null(Buff(scene, "BagSlot1").HeldItem);
        Assert.Same(eye, Buff(scene, "ActiveSlot2").HeldItem);
    }

    [Fact]
    public void SoundSlidersSetTheirMixerGroupAndAreRemembered()
    {
        Start();
        var music = scene["Music"].GetComponent<AudioController>();
        // The default Music pref of 0.8 maps to 0 on the mixer.
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("Music"));
        music.audioMixer.GetFloat("Music", out float level);
        Assert.Equal(0, level, 3);
        Click(460, 1040);
        // The Settings slider click at (860, 740) sets 0.25, which maps to -55 on the mixer. The
        // fill image follows the value.
        Click(860, 740);
        music.audioMixer.GetFloat("Music", out level);
        Assert.Equal(-55, level, 3);
        Assert.Equal(0.25f, music.fillable.fillAmount, 3);
        // The level and slider value come back after a restart, and the untouched Effects slider
        // keeps 0.8.
        Restart();
        music = scene["Music"].GetComponent<AudioController>();
        Assert.Equal(0.25f, music.scrollbar.value, 3);
        music.audioMixer.GetFloat("Music", out level);
        Assert.Equal(-55, level, 3);
        Assert.Equal(0.8f, scene["Effects"].GetComponent<AudioController>().scrollbar.value);
    }

    [Fact]
    public void MusicFollowsTheFightAndFadesOut()
    {
        Start();
        var music = scene["MusicPlayer"].GetComponent<MusicController>();
        Assert.True(music.audioSource1.isPlaying);
        Output();
        // An enemy brings in the combat track. After 240 frames the two sources have fully crossed
        // over.
        Spawn<EnemyController>("EnemyMelee", new Vector3(10, 0, 8));
        Engine.Frames(240);
        Assert.Contains("sound: combat", Output());
        Assert.True(music.audioSource2.volume > 0.9f);
        Assert.Equal(0, music.audioSource1.volume);
        // Setting stop fades the combat source down to 0.
        music.stop = true;
        Engine.Frames(240);
        Assert.Equal(0, music.audioSource2.volume);

        var final = scene["FinalMusic"].GetComponent<AdvanceAudioSource>();
        // After 15 frames a FadeIn(2) is still below full volume. By 35 frames it has reached 1.
        final.FadeIn(2);
        Engine.Frames(15);
        Assert.True(final.isPlaying && final._audioSource.volume < 1);
        Engine.Frames(20);
        Assert.Equal(1, final._audioSource.volume);
        Assert.Contains("sound: final_intro", Output());
        // Once FadeOut finishes, the source is at 0 and no longer playing.
        final.FadeOut(1);
        Engine.Frames(70);
        Assert.Equal(0, final._audioSource.volume);
        Assert.False(final._audioSource.isPlaying);
        // SetNewClip swaps the clip and brings it to full volume. The log shows the new clip
        // playing before the Pay sound.
        final.SetNewClip(AudioClip.Create("other", 44100, 1, 44100, false));
        Engine.Frames(70);
        Assert.Equal("other", final._audioSource.clip.name);
        Assert.Equal(1, final._audioSource.volume);
        SoundController.Instance.PlaySound("Pay");
        Assert.Matches("sound: other(.|\n)*sound: Pay", Output());
    }

    [Fact]
    public void KeeperEyesFollowThePointerAndTipsTurnToTheCentre()
    {
        Start();
        var keeper = scene["Keeper"].GetComponent<KeeperEyes>();
        var eyes = (RectTransform)scene["Eyes"].transform;
        keeper.ResetEyes();
        // With smoothing, the eyes move only 1 to 3 in the first frame and settle at 12.5 after
        // 120 frames.
        Input.SetMousePosition(1440, 540);
        Engine.Frame();
        Assert.InRange(eyes.anchoredPosition.x, 1, 3);
        Engine.Frames(120);
        Assert.Equal(new Vector2(12.5f, 0), eyes.anchoredPosition);
        keeper.SetSmoothing(false);
        // Without smoothing, the eyes jump at once, reaching (-25, 15) for the top-left corner.
        Input.SetMousePosition(0, 1080);
        Engine.Frame();
        Assert.Equal(new Vector2(-25, 15), eyes.anchoredPosition);
        // With the pointer unchanged, the new limits give (0, 10).
        keeper.SetMaxOffsets(-5, 10);
        Engine.Frame();
        Assert.Equal(new Vector2(0, 10), eyes.anchoredPosition);
        keeper.ResetEyes();
        Assert.Equal(Vector2.zero, eyes.anchoredPosition);

        // A token's tip sits opposite its offset at -0.4 times it: (300, 200) gives (-120, -80),
        // and (-300, -200) gives (120, 80).
        AbilityContainer token = AbilityController.Instance.CreateAbility("armor");
        Click(100, 1040);
        var tip = (RectTransform)token.tip.transform;
        token.rectTransform.anchoredPosition = new Vector2(300, 200);
        Engine.Frame();
        Assert.Equal(new Vector2(-120, -80), tip.anchoredPosition);
        token.rectTransform.anchoredPosition = new Vector2(-300, -200);
        Engine.Frame();
        Assert.Equal(new Vector2(120, 80), tip.anchoredPosition);
    }

    [Fact]
    public void TriggersAndTimers()
    {
        Start();
        // Time keeps running until the player is moved to (0, 0, 7.5). One frame later the trigger
        // has set timeScale to 0.
        scene["Portal"].SetActive(true);
        Spawn<EnemyController>("EnemyMelee", new Vector3(0, 0, 8)).enabled = false;
        Engine.Frames(2);
        Assert.Equal(1, Time.timeScale);
        PlayerController.Instance.transform.position = new Vector3(0, 0, 7.5f);
        Engine.Frame();
        Assert.Equal(0, Time.timeScale);

        // Start builds a fresh scene on the same data.
        Start();
        // SetStat takes name/type/value text. A speed of 50 is shown as 5 on the Abilities panel.
        AbilityController.Instance.SetStat("speed/float/50");
        AbilityController.Instance.DrawStats();
        Click(100, 1040);
        Assert.Equal("5", scene["speedStat"].GetComponent<TMP_Text>().text);
        // Closing the canvases also hides the helper line.
        LineControl.Instance.helperLineObj.gameObject.SetActive(true);
        UICanvasController.Instance.DisableCanvases();
        Assert.False(LineControl.Instance.helperLineObj.gameObject.activeSelf);

        // A death effect lasts at least 55 frames and is gone by frame 61.
        UnityEngine.Object.Instantiate(scene["DeathEffect"]);
        Engine.Frames(55);
        Assert.Single(Live("DeathEffect"));
        Engine.Frames(6);
        Assert.Empty(Live("DeathEffect"));
    }

    [Fact]
    public void FloatMapSetsUpdatesInPlaceAndReadsZeroForMissingKeys()
    {
        // Setting through the indexer overwrites an existing key instead of adding a second entry.
        var map = new SerializableDicitionary();
        map["speed"] = 1.5f;
        map["speed"] = 2.5f;
        map.Add("range", 4);
        Assert.Equal(2.5f, map["speed"]);
        Assert.Equal(4, map.Find("range"));
        Assert.True(map.Contains("range"));
        Assert.False(map.Contains("armor"));
        // A missing key reads as 0 rather than throwing.
        Assert.Equal(0, map["armor"]);
    }
}
