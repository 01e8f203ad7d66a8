/*
 * Runs the enemy waves and saves the wave number. After load it waits for the NextWave button,
 * then builds a random enemy list within a danger budget. Each enemy spawns after an effect at a
 * random point away from the player. It waits until the live-enemy count reaches zero, then
 * advances the wave, saves, heals the player and waits for the button again. CheckFinal, called at
 * several points, ends the cycle and fires the final event from wave 15 unless the "Infinity" pref
 * is set.
 */
using UnityEngine;
using LanbeRa.Umbracide.SaveLoad;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class WaveController : SaveableBehaviour<WaveController.SaveData>
{
    public class SaveData
    {
        public int wave;
    }
    [System.Serializable]
    public struct EnemyContainer
    {
        /// <summary>
        /// The cost this enemy takes from the wave's danger budget.
        /// </summary>
        public int danger;
        public GameObject enemyPrefab;
        public GameObject spawnEffect;
    }

    public static WaveController Instance;

    [SerializeField] private int _startDanger = 10;
    [SerializeField] private int _dangerPerWave = 10;

    /// <summary>
    /// Minimum distance from the player for spawn points.
    /// </summary>
    [SerializeField] private float _saveRadius = 3;
    private readonly int _attempsToSpawn = 10;

    public EnemyContainer[] enemyContainers;
    public int wave;
    [SerializeField] private TMP_Text waveCount;
    
    public GameObject firstWaveTip;
    public GameObject waveTip;
    public GameObject finalTip;


    public UnityEngine.Events.UnityEvent onWaveStart;
    public UnityEngine.Events.UnityEvent onWaveEnd;
    public UnityEngine.Events.UnityEvent final;

    /// <summary>
    /// The wave budget. The setter is empty, so assignments are ignored.
    /// </summary>
    private int RealDanger { 
        get
        {
            return _startDanger + _dangerPerWave * wave;
        }
        set
        {
        }
    }


    public override void PostLoadAwake()
    {
        // The count is static, so it is reset before a new wave controller starts.
        EnemyController.count = 0;
        Instance = this;
        StartCoroutine(WaitForFirstWave());
        
        // Both this manager's save and the shop save are blocked while any enemy is alive.
        SaveLoadManager.Find(managerName).AddBlocker(delegate
        {
            return EnemyController.count > 0;
        });
        
        SaveLoadManager.Find("SaveLoad_Shop").AddBlocker(delegate
        {
            return EnemyController.count > 0;
        });
    }

    void Update()
    {
        waveCount.text = "ВОЛНА: " + wave.ToString();
    }

    /// <summary>
    /// Creates list of enemy's to spawn. Danger determines as (Start danger + Danger per wave * wave).
    /// <br></br> F.e. if Start danger = 10, Danger per wave = 10 and wave = 0 max danger for wave is 10 (10 + 10 * 0 = 10).
    /// Wave = 1 = maxDanger = 20
    /// </summary>
    /// <returns>List of enemy, that will spawn on next wave</returns>
    public List<EnemyContainer> CreateWave()
    {
        // Leftover items are cleared before each wave.
        Item.DestroyAll();
        List<EnemyContainer> enemies = new List<EnemyContainer>();
        List<EnemyContainer> containers = new List<EnemyContainer>();

        foreach (var container in enemyContainers)
        {
            // Only enemies costing strictly less than half the budget are eligible; the integer
            // halving of a budget of 30 gives 15, which excludes danger 15.
            if (container.danger < RealDanger/2)
                containers.Add(container);
        }


        float currentDanger = RealDanger;

        // The loop ends only once every remaining entry costs more than the budget left, so each
        // entry needs a positive danger. With a budget of 20 and costs 3 and 8: 8 leaves 12, 8
        // leaves 4, the 8 is dropped, 3 leaves 1, the 3 is dropped, and the result is [8, 8, 3].
        while (true)
        {
            for (int i = 0; i < containers.Count; i++)
            {
                if (containers[i].danger > currentDanger)
                {
                    containers.RemoveAt(i);
                    // Stepping i back after RemoveAt keeps the next entry from being skipped.
                    i--;
                }
            }

            if (containers.Count <= 0) 
                return enemies;

            int randomIndex = Random.Range(0, containers.Count);

            enemies.Add(containers[randomIndex]);

            currentDanger -= containers[randomIndex].danger;
        }
    }

    public Vector3 GetRandomPoint()
    {
        Vector3 player = PlayerController.Instance.transform.position;

        Vector2 playerField = PlayerController.Instance.playField;

        float halfWidth = playerField.x / 2;
        float halfHeight = playerField.y / 2;


        Vector3 location;
        int attemps = 0;

        // Tries up to ten uniform points in a field centred on the world origin at y = 0,
        // measuring distance to the player in 3D.
        do
        {
            float x = Random.Range(-halfWidth, halfWidth);
            float z = Random.Range(-halfHeight, halfHeight);

            location = new Vector3(x, 0, z);

            attemps++;

        } while (Vector3.Distance(location, player) < _saveRadius && attemps < _attempsToSpawn);


        // Fallback: a point exactly _saveRadius from the player, clamped to the field. The clamp
        // can bring it closer than that radius.
        if (attemps >= _attempsToSpawn)
        {
            float angle = Random.Range(0f, 360f);

            Vector3 direction = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0, Mathf.Cos(angle * Mathf.Deg2Rad));

            location = player + direction * _saveRadius;

            location.x = Mathf.Clamp(location.x, -halfWidth, halfWidth);
            location.z = Mathf.Clamp(location.z, -halfHeight, halfHeight);
        }


        return location;
    }

    public void SpawnWave()
    {
        SoundController.Instance.PlaySound("StartWave");
        foreach (var obj in CreateWave())
        {
            // The effect and the enemy share the point, and the enemy appears 0.725 seconds after
            // the effect.
            Vector3 point = GetRandomPoint();
            Instantiate(obj.spawnEffect, point, Quaternion.identity);
            StartCoroutine(SpawnAfterTime(obj.enemyPrefab, point));
        }

        StartCoroutine(WaitForKillEveryOne());
    }

    public IEnumerator SpawnAfterTime(GameObject spawnObj, Vector3 position)
    {
        // CheckFinal has side effects: it stops coroutines and starts the finale.
        if (CheckFinal())
            yield break;

        yield return new WaitForSeconds(0.725f);
        Instantiate(spawnObj, position, Quaternion.identity);
    }

    public IEnumerator WaitForKillEveryOne()
    {
        if (CheckFinal())
            yield break;

        // The three-second wait outlasts the 0.725-second spawn delay, so the spawned enemies have
        // raised the count before it is checked.
        yield return new WaitForSeconds(3);
        yield return new WaitUntil(delegate
        {
            return EnemyController.count <= 0;
        });
        wave++;

        AbilityController.Instance.maxAbilityCount++;

        SaveLoadManager.Find(managerName).Save();

        // healPerWave is a percentage: 20 with max health 100 heals 20.
        PlayerController.Instance.healthController.Heal(PlayerController.Instance.healthController.maxHealth * (PlayerController.Instance.healPerWave / 100f));

        // Checked after the increment and save, so reaching wave 15 ends the cycle before the next
        // prompt.
        if (CheckFinal())
            yield break;

        waveTip.SetActive(true);
        yield return new WaitUntil(() => Input.GetButtonDown("NextWave"));
        waveTip.SetActive(false);

        SpawnWave();
    }

    public IEnumerator WaitForFirstWave()
    {
        if (CheckFinal())
            yield break;
            
        yield return new WaitUntil(() => Input.GetButtonDown("NextWave"));
        firstWaveTip.SetActive(false);
        SpawnWave();
    }

    public bool CheckFinal()
    {
        // StopAllCoroutines stops this behaviour's own coroutines, including pending spawns and
        // waits.
        if (wave >= 15 && PlayerPrefs.GetInt("Infinity") == 0)
        {
            StopAllCoroutines();
            Destroy(waveTip);
            Destroy(firstWaveTip);
            finalTip.SetActive(true);
            final.Invoke();
            return true;
        }
        
        return false;
    }

    public override object Save()
    {
        // Only the wave number is persisted.
        return new SaveData() { wave = wave };
    }

    public override void Load(object data)
    {
        SaveData saveData = (SaveData)data;
        wave = saveData.wave;
    }
}
