/*
 * Singleton that turns the board of ability tokens into player stats and saves and restores the
 * board. CheckCrafts rebuilds the links as ability-name pairs, counts each AbilityCraft pattern in
 * them and fires its onCraft event once per match. It then rebuilds stats from defaultStats plus
 * per-token simpleBuffs and shop buffs, and sends them to PlayerController and the stat texts.
 * Stat and buff changes arrive as "key/type/value" strings. Save and Load, overrides of the
 * SaveableBehaviour base, store tokens, their links by ID, items, health and counters; which
 * crafts are unlocked is kept separately in crafts.json under the streaming assets path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanbeRa.Umbracide.SerializableVars;
using LanbeRa.Umbracide.SaveLoad;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.IO;
using Newtonsoft.Json;

public class AbilityController : SaveableBehaviour<AbilityController.SaveData>
{
    /// <summary>
    /// Set in PostLoadAwake; tokens and other code reach the controller through it.
    /// </summary>
    public static AbilityController Instance;

    /// <summary>
    /// Board cap checked by CreateAbility and restored from the save.
    /// </summary>
    public int maxAbilityCount = 10;
    [HideInInspector]
    public List<string> destroyedAbilites = new List<string>();

    /// <summary>
    /// Working stat table, rebuilt from defaultStats on every CheckCrafts. Values are boxed, so
    /// SetStat's casts need the stored type to match.
    /// </summary>
    SDictionary<string, object> stats = new SDictionary<string, object>();
    public SDictionary<string, object> defaultStats = new SDictionary<string, object>();
    [SerializeField]
    private SDictionary<string, float> simpleBuffs = new SDictionary<string, float>();
    /// <summary>
    /// Shop flags and values. CheckCrafts and SetStat cast eyeBuff, heartBuff and stepBuff to bool,
    /// so those keys must hold bools.
    /// </summary>
    public SDictionary<string, object> shopBuffs = new SDictionary<string, object>();

    /// <summary>
    /// Deduplicated links as sorted ability-name pairs, filled by GetCurrentGraph.
    /// </summary>
    public List<StringPair> currentGraph = new List<StringPair>();

    [System.Serializable]
    public class AbilityCraft
    {
        public string craftName;
        public List<StringPair> craftStruct;
        public UnityEvent onCraft;
        public GameObject craftObj;
    }

    [System.Serializable]
    public class StringPair
    {
        public string first;
        public string second;
        [HideInInspector]
        public string uniqueID;
        public StringPair(string first, string second, string uniqueID)
        {
            this.first = first;
            this.second = second;
            this.uniqueID = uniqueID;
        }
        /// <summary>
        /// Compares names only. Recipe counting uses it, so two links between the same ability
        /// names count as equal.
        /// </summary>
        public bool Equals(StringPair obj)
        {
            return obj.first == first && obj.second == second;
        }

        /// <summary>
        /// Also compares uniqueID, so two distinct links with equal names stay apart.
        /// </summary>
        public bool AllEquals(StringPair obj)
        {
            return obj.first == first && obj.second == second && obj.uniqueID == uniqueID;
        }


        /// <summary>
        /// Puts the pair in string.Compare order so both directions of a link give one key. For
        /// example, ("speed", "armor") becomes ("armor", "speed"); equal values are left as they
        /// are.
        /// </summary>
        public void Sort()
        {
            int compare = string.Compare(first, second);

            if (compare == 0)
            {
                return;
            }
            else if (compare > 0)
            {
                string temp = first;
                first = second;
                second = temp;
            }
        }
        /// <summary>
        /// True when an entry matches on both names and uniqueID.
        /// </summary>
        public bool ContainsIn(List<StringPair> stringPairs)
        {
            foreach (StringPair pair in stringPairs)
            {
                if (pair.AllEquals(this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts entries that are equal by names only.
        /// </summary>
        public int CountIn(List<StringPair> stringPairs)
        {
            int count = 0;
            foreach (StringPair pair in stringPairs)
            {
                if (pair.Equals(this))
                {
                    count++;
                }
            }
            return count;
        }
    }
    public AbilityCraft[] abilityCrafts;
    public GameObject[] abilitesPrefabs;
    public Transform abilitesParent;

    /// <summary>
    /// Raised by tokens when links or the set of tokens change.
    /// </summary>
    public UnityEvent OnGraphChange;
    public GameObject abyssZone;
    public Animator abyssAnimator;
    public RectTransform abyssZoneRect;

    public TMP_Text abilitesCount;

    public AudioSource dragEffect;
    public AudioSource endDragEffect;

    public AudioDictionary audioDictionary;

    public Image newCraftImage;
    public TMP_Text newCraftText;

    /// <summary>
    /// Countdown behind the new-craft banner's opacity; ShowNewCraft sets it to 3 and Update lowers
    /// it.
    /// </summary>
    [HideInInspector]
    public float newCraftAlpha;

    [System.Serializable]
    public class SaveNode
    {
        public string id;
        public string abilityName;
        public float x;
        public float y;
        public List<string> connections = new List<string>();
    }

    [System.Serializable]
    public class SaveItem
    {
        public float x;
        public float z;
        public string abilityName;
    }
    [System.Serializable]
    public class SaveData
    {
        public List<SaveNode> saveNodes = new List<SaveNode>();
        public List<SaveItem> saveItems = new List<SaveItem>();
        public int lastID;
        public int maxAbilityCount;
        public float health;
    }

    public TMP_Text speedField;
    public TMP_Text attackPowerField;
    public TMP_Text armorField;
    public TMP_Text maxHealthField;
    public TMP_Text rangeField;
    public TMP_Text healPowerField;
    public TMP_Text attackSpeedField;

    /// <summary>
    /// Sets the singleton and caches the abyss zone's RectTransform, which tokens use for their
    /// distance checks.
    /// </summary>
    public override void PostLoadAwake()
    {
        Instance = this;
        abyssZoneRect = abyssZone.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Crafts are checked first, then the saved unlock states are applied. A second check runs 0.1
    /// s of unscaled time later and sees the board and unlock states as they stand by then. In the
    /// first pass, ShowNewCraft depends on each craft object's active state before the file is
    /// read.
    /// </summary>
    public void Start()
    {
        CheckCrafts();
        LoadCrafts();
        StartCoroutine(StartCallBack_C());

    }

    public IEnumerator StartCallBack_C()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        CheckCrafts();
    }
    private void Update()
    {
        // Shows the number of tokens on the board against the cap.
        abilitesCount.text = AbilityContainer.abilityContainers.Count + "/" + maxAbilityCount + " умений.";
        if (AbilityContainer.draging)
        {
            // The drag sound eases toward full volume while any token is dragged and falls five
            // times faster otherwise, snapping to zero below 0.1. Unscaled time keeps this running
            // when timeScale is zero.
            dragEffect.volume = Mathf.Lerp(dragEffect.volume, 1, Time.unscaledDeltaTime);
        }
        else
        {
            dragEffect.volume = Mathf.Lerp(dragEffect.volume, 0, Time.unscaledDeltaTime * 5);
            if (dragEffect.volume < 0.1f)
            {
                dragEffect.volume = 0;
            }
        }

        // Alpha drops by one per real second from a maximum of 3 and is capped at 1 for display.
        // After ShowNewCraft the banner stays fully opaque for about 2 s, then fades over 1 s.
        newCraftAlpha -= Time.unscaledDeltaTime;
        newCraftAlpha = Mathf.Clamp(newCraftAlpha, 0, 3);
        Color newColor = Color.white;
        newColor.a = newCraftAlpha > 1 ? 1 : newCraftAlpha;
        newCraftImage.color = newColor;
        newColor = Color.black;
        newColor.a = newCraftAlpha > 1 ? 1 : newCraftAlpha;
        newCraftText.color = newColor;
    }


    /// <summary>
    /// Unlocked crafts are written out whenever the controller is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        SaveCrafts();
    }
    /// <summary>
    /// Spawns a token for an ability name at a random point near the parent, or returns null when
    /// the board already holds maxAbilityCount tokens. Prefabs are loaded from the Abilites
    /// resources folder when the array is empty. A name that matches no prefab falls back to the
    /// first prefab. Initialize is called after the position is set.
    /// </summary>
    public AbilityContainer CreateAbility(string abilityName)
    {
        if (AbilityContainer.abilityContainers.Count >= maxAbilityCount)
        {
            return null;
        }

        if (abilitesPrefabs.Length == 0)
        {
            abilitesPrefabs = Resources.LoadAll<GameObject>("Abilites");
        }


        int index = 0;
        for (int i = 0; i < abilitesPrefabs.Length; i++)
        {
            if (abilitesPrefabs[i].GetComponent<AbilityContainer>().abilityName == abilityName)
            {
                index = i;
                break;
            }
        }

        GameObject spawned = Instantiate(abilitesPrefabs[index], abilitesParent);
        spawned.GetComponent<RectTransform>().anchoredPosition = GetRandomPoint();
        spawned.GetComponent<AbilityContainer>().Initialize();
        return spawned.GetComponent<AbilityContainer>();
    }


    /// <summary>
    /// Picks a uniform angle and a distance from 0 to 250 around the parent's anchored position. At
    /// 90 degrees and distance 100, the point is 100 units straight above it.
    /// </summary>
    public Vector2 GetRandomPoint()
    {
        float randRad = Random.Range(0f, 360) * Mathf.Deg2Rad;
        float dist = Random.Range(0f, 250f);
        float x = abilitesParent.GetComponent<RectTransform>().anchoredPosition.x + Mathf.Cos(randRad) * dist;
        float y = abilitesParent.GetComponent<RectTransform>().anchoredPosition.y + Mathf.Sin(randRad) * dist;


        return new Vector2(x, y);
    }

    /// <summary>
    /// Each link appears in both tokens' lists. The uniqueID built from sorted token IDs lets
    /// ContainsIn drop the second copy. An empty board gives an empty graph.
    /// </summary>
    public void GetCurrentGraph()
    {
        currentGraph = new List<StringPair>();
        if (AbilityContainer.abilityContainers.Count == 0)
        {
            return;
        }
        foreach (AbilityContainer abilityContainer in AbilityContainer.abilityContainers)
        {
            foreach (AbilityContainer.ConnectionData connection in abilityContainer.connectionDatas)
            {
                // Token IDs are sorted first so the pair seen from either end builds the same
                // uniqueID: "ability: 3" and "ability: 7" give "ability: 3ability: 7" both ways.
                StringPair IDPair = new StringPair(abilityContainer.ID, connection.pair.ID, "0");
                IDPair.Sort();
                StringPair abilityNamePair = new StringPair(abilityContainer.abilityName, connection.pair.abilityName, IDPair.first + IDPair.second);
                // Names are sorted too, so recipe pairs only match when written in the same sorted
                // order.
                abilityNamePair.Sort();
                if (!abilityNamePair.ContainsIn(currentGraph))
                {
                    currentGraph.Add(abilityNamePair);
                }
            }
        }
    }

    /// <summary>
    /// Orders pairs in place by first, then by second, using ordinal comparison.
    /// </summary>
    public void SortGraph(List<StringPair> pairs)
    {
        pairs.Sort(delegate (StringPair a, StringPair b)
        {
            int firstCompare = string.Compare(a.first, b.first, System.StringComparison.Ordinal);
            if (firstCompare != 0)
            {
                return firstCompare;
            }

            // If the first elements are equal, sort by the second element
            return string.Compare(a.second, b.second, System.StringComparison.Ordinal);
        });
    }
    /// <summary>
    /// Counts how many disjoint copies of the pattern multiset can be taken from the sequence,
    /// matching by names only. Each pass removes one matching element per pattern entry from a
    /// working copy and stops at the first entry it cannot find. For pattern [A-B, B-C] and
    /// sequence [A-B, A-B, B-C], the first pass removes A-B and B-C, and the second finds A-B but
    /// no B-C, so the result is 1. Null lists, an empty pattern or a pattern longer than the
    /// sequence give 0.
    /// </summary>
    public int CountOccurrences(List<StringPair> pattern, List<StringPair> sequence)
    {
        if (pattern == null || sequence == null || pattern.Count == 0)
            return 0;

        if (pattern.Count > sequence.Count)
            return 0;

        // Для отслеживания количества полных совпадений
        int fullMatchCount = 0;

        // Копируем последовательность, чтобы удалять элементы по мере сопоставления, но сохранить оригинальный список
        List<StringPair> sequenceCopy = new List<StringPair>(sequence);

        while (true)
        {
            bool fullMatch = true;

            // Пытаемся найти все элементы из pattern в sequenceCopy
            foreach (StringPair item in pattern)
            {
                bool found = false;
                for (int i = 0; i < sequenceCopy.Count; i++)
                {
                    if (sequenceCopy[i].Equals(item))
                    {
                        sequenceCopy.RemoveAt(i); // Убираем совпавший элемент
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    fullMatch = false;
                    break;
                }
            }

            if (!fullMatch)
                break;

            fullMatchCount++;
        }

        return fullMatchCount;
    }

    /// <summary>
    /// Rebuilds stats from scratch in a fixed order: graph, defaults, recipe events, per-token
    /// buffs, shop buffs, then the push to the player and the texts. The order matters because the
    /// shop buffs read range and maxHealth after crafts and tokens have added to them.
    /// </summary>
    public void CheckCrafts()
    {
        GetCurrentGraph();
        ResetStats();

        
        foreach (AbilityCraft craft in abilityCrafts)
        {
            int count = CountOccurrences(craft.craftStruct, currentGraph);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // onCraft fires once per disjoint match, so two copies of a recipe apply it
                    // twice.
                    craft.onCraft.Invoke();
                }
                // A recipe whose object is still inactive is being found for the first time, which
                // triggers the banner.
                if (!craft.craftObj.activeSelf)
                {
                    ShowNewCraft();
                }
                craft.craftObj.SetActive(true);
            }
        }

        foreach (AbilityContainer ability in AbilityContainer.abilityContainers)
        {
            // Each token adds its simpleBuffs amount to the stat named after its ability; the
            // Simple_Ability case ignores the trailing value.
            SetStat(ability.abilityName + "/Simple_Ability/-");
        }

        if ((bool)shopBuffs["eyeBuff"])
        {
            // For example, a range of 3 adds 30 attack power.
            SetStat("attackPower/float/" + ((float)stats["range"] * 10));
        }

        if ((bool)shopBuffs["heartBuff"])
        {
            // For example, maxHealth 100 adds 5 armor; healPower is then set outright to the int
            // 1.
            SetStat("armor/float/" + ((float)stats["maxHealth"] * 0.05f));
            stats["healPower"] = 1;
        }

        if ((bool)shopBuffs["stepBuff"])
        {
            SetStat("speed/float/" + 2.5f);
        }

        PlayerController.Instance.SetPlayerStats(stats);
        DrawStats();
    }

    /// <summary>
    /// Copies the defaults into the working table before each rebuild.
    /// </summary>
    public void ResetStats()
    {
        stats.CopyFrom(defaultStats);
    }
    /// <summary>
    /// Applies a "key/type/value" string. A bool overwrites, int and float add to the stored value,
    /// a string appends, and Simple_Ability adds simpleBuffs[key]. With fewer than three parts, or
    /// a number that fails to parse, the table is left as it is; parts beyond the third are
    /// ignored. The int and float cases cast the stored value, so the key must already hold that
    /// type.
    /// </summary>
    public void SetStat(string keyValue)
    {
        string[] parts = keyValue.Split('/');
        if (parts.Length < 3)
        {
            return;
        }

        string key = parts[0];
        string type = parts[1];
        string value = parts[2];

        switch (type)
        {
            case "bool":
                if (bool.TryParse(value, out bool boolValue))
                {
                    stats[key] = boolValue;
                }
                break;

            case "int":
                if (int.TryParse(value, out int intValue))
                {
                    stats[key] = (int)stats[key] + intValue;
                }
                break;

            case "float":
                if (float.TryParse(value, out float floatValue))
                {
                    // With heartBuff, every float maxHealth gain is raised by 10%, so +20 becomes
                    // +22.
                    if (key == "maxHealth" && (bool)shopBuffs["heartBuff"])
                    {
                        floatValue *= 1.1f;
                    }

                    stats[key] = (float)stats[key] + floatValue;
                }
                break;

            case "string":
                stats[key] = stats[key] + value;
                break;

            case "Simple_Ability":
                stats[key] = (float)stats[key] + simpleBuffs[key];
                break;
        }
    }

    /// <summary>
    /// Uses the same format and rules as SetStat but writes to shopBuffs, with no Simple_Ability
    /// case and no heartBuff scaling.
    /// </summary>
    public void SetShopBuff(string keyValue)
    {
        string[] parts = keyValue.Split('/');
        if (parts.Length < 3)
        {
            return;
        }

        string key = parts[0];
        string type = parts[1];
        string value = parts[2];

        switch (type)
        {
            case "bool":
                if (bool.TryParse(value, out bool boolValue))
                {
                    shopBuffs[key] = boolValue;
                }
                break;

            case "int":
                if (int.TryParse(value, out int intValue))
                {
                    shopBuffs[key] = (int)shopBuffs[key] + intValue;
                }
                break;

            case "float":
                if (float.TryParse(value, out float floatValue))
                {
                    shopBuffs[key] = (float)shopBuffs[key] + floatValue;
                }
                break;

            case "string":
                shopBuffs[key] = shopBuffs[key] + value;
                break;
        }
    }

    /// <summary>
    /// A stat stored as null shows as empty text.
    /// </summary>
    public void DrawStats()
    {
        speedField.text = stats["speed"]?.ToString() ?? "";
        attackPowerField.text = stats["attackPower"]?.ToString() ?? "";
        armorField.text = stats["armor"]?.ToString() ?? "";
        maxHealthField.text = stats["maxHealth"]?.ToString() ?? "";
        rangeField.text = stats["range"]?.ToString() ?? "";
        healPowerField.text = stats["healPower"]?.ToString() ?? "";
        attackSpeedField.text = stats["attackSpeed"]?.ToString() ?? "";
    }

    public void ShowAbyss()
    {
        abyssZone.SetActive(true);
        abyssAnimator.SetBool("Show", true);
    }

    public void DontShowAbyss()
    {
        abyssZone.SetActive(false);
        abyssAnimator.SetBool("Show", false);
    }

    public void DestroyAllAbilites()
    {
        AbilityContainer.DestroyAllAbility();
    }

    /// <summary>
    /// Writes the names of active recipe objects as a JSON array of strings to crafts.json in the
    /// streaming assets folder.
    /// </summary>
    public void SaveCrafts()
    {
        List<string> actives = new List<string>();
        foreach (AbilityController.AbilityCraft craft in abilityCrafts)
        {
            if (craft.craftObj.activeSelf)
            {
                actives.Add(craft.craftObj.name);
            }
        }



        string json = JsonConvert.SerializeObject(actives);

        byte[] data = System.Text.Encoding.UTF8.GetBytes(json);
        File.WriteAllBytes(Application.streamingAssetsPath + "/crafts.json", data);
    }

    /// <summary>
    /// Hides every recipe object, then, if crafts.json exists and holds a list, shows those whose
    /// names appear in it. A missing file or a null result leaves them all hidden.
    /// </summary>
    public void LoadCrafts()
    {
        foreach (AbilityCraft craft in abilityCrafts)
        {
            if (craft.craftObj != null)
            {
                craft.craftObj.SetActive(false);
            }
        }


        if (!File.Exists(Application.streamingAssetsPath + "/crafts.json"))
        {
            return;
        }

        byte[] data = File.ReadAllBytes(Application.streamingAssetsPath + "/crafts.json");
        string json = System.Text.Encoding.UTF8.GetString(data);

        List<string> actives = JsonConvert.DeserializeObject<List<string>>(json);
        if (actives == null)
            return;
        foreach (AbilityCraft craft in abilityCrafts)
        {
            craft.craftObj.SetActive(actives.Contains(craft.craftObj.name));
        }
    }

    /// <summary>
    /// Starts the banner countdown at its maximum and plays the discovery sound.
    /// </summary>
    public void ShowNewCraft()
    {
        newCraftAlpha = 3f;
        SoundController.Instance.PlaySound("NewCraft");
    }

    /// <summary>
    /// Prunes destroyed tokens, then records the counters, player health, every token with its
    /// position and partner IDs, and every item. Each link is written into the nodes of both its
    /// tokens; Load's duplicate check builds it once.
    /// </summary>
    public override object Save()
    {
        for (int i = 0; i < AbilityContainer.abilityContainers.Count; i++)
        {
            if (AbilityContainer.abilityContainers[i] == null)
            {
                AbilityContainer.abilityContainers.RemoveAt(i);
                i--;
            }
        }

        SaveData data = new SaveData
        {
            lastID = AbilityContainer.lastID,
            health = PlayerController.Instance.healthController.Health,
            maxAbilityCount = maxAbilityCount
        };
        Debug.Log(AbilityContainer.abilityContainers.Count);
        foreach (AbilityContainer ability in AbilityContainer.abilityContainers)
        {
            Debug.Log("I AM TRYING TO SAVE!: " + ability.ID);
            
                

                
                SaveNode saveNode = new SaveNode
                {
                    x = ability.rectTransform.anchoredPosition.x,
                    y = ability.rectTransform.anchoredPosition.y,
                    abilityName = ability.abilityName,
                    id = ability.ID,
                };
                List<string> connections = new List<string>();
                foreach (AbilityContainer.ConnectionData connection in ability.connectionDatas)
                {
                    connections.Add(connection.pair.ID);
                }
                saveNode.connections = connections;

                data.saveNodes.Add(saveNode);
            
        }

        data.saveItems = new List<SaveItem>();
        foreach (Item item in Item.Items)
        {
            SaveItem saveItem = new SaveItem
            {
                x = item.transform.position.x,
                z = item.transform.position.z,
                abilityName = item.abilityName
            };

            data.saveItems.Add(saveItem);
        }

        return data;
    }


    /// <summary>
    /// Rebuilds the board in two passes. All tokens are created with their saved IDs and positions
    /// first, so every partner can be found by ID when links are restored in the second pass.
    /// </summary>
    public override void Load(object data)
    {
        AbilityContainer.abilityContainers.Clear();


        SaveData saveData = (SaveData)data;
        // Set before any token is created so that CreateAbility's cap uses the saved limit.
        maxAbilityCount = saveData.maxAbilityCount;
        List<Pair<AbilityContainer, SaveNode>> saveNodes = new List<Pair<AbilityContainer, SaveNode>>();

        foreach (SaveNode save in saveData.saveNodes)
        {
            AbilityContainer ability = CreateAbility(save.abilityName);
            // Replaces the ID that Initialize generated, since saved links refer to the saved IDs.
            ability.ID = save.id;
            ability.rectTransform.anchoredPosition = new Vector2(save.x, save.y);
            Pair<AbilityContainer, SaveNode> pair = new Pair<AbilityContainer, SaveNode>
            {
                first = ability,
                second = save
            };
            saveNodes.Add(pair);
        }
        foreach (Pair<AbilityContainer, SaveNode> pair in saveNodes)
        {
            foreach (string connectionID in pair.second.connections)
            {
                pair.first.LOAD_MakeConnection(AbilityContainer.Find(connectionID));
            }
        }

        OnGraphChange.Invoke();

        // Restored after creation because each Initialize call advanced the counter; new tokens
        // then continue from the saved value.
        AbilityContainer.lastID = saveData.lastID;
        PlayerController.Instance.healthController.Health = saveData.health;

        foreach (SaveItem saveItem in saveData.saveItems)
        {
            Vector3 pos = new Vector3(saveItem.x, 0, saveItem.z);

            Item.Spawn(saveItem.abilityName, pos);
        }
    }
}
