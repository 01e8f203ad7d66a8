/*
 * Makes a draggable UI token that stands for one ability on a board and links it to other tokens
 * by lines. Left-button drags move the token and pull its line ends along, and dropping it within
 * 500 units of the abyss zone destroys it. Right-button drags draw a helper line from LineControl,
 * highlight the nearest other token within 120 units, and on release toggle a link to it. Every
 * live token sits in a static registry that nearest-token searches, ID lookups and
 * AbilityController's graph and save code read. A link is stored on both tokens as ConnectionData
 * entries that share one LineRenderer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityContainer : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Set by Initialize to "ability: " plus the counter, and overwritten by AbilityController.Load
    /// with the saved ID; saved links are matched by this string.
    /// </summary>
    public string ID = string.Empty;

    /// <summary>
    /// Shared counter behind new IDs; it is incremented before use, so the first token gets
    /// "ability: 1".
    /// </summary>
    public static int lastID = 0;
    /// <summary>
    /// Registry of every initialized token, shared with AbilityController; entries that compare
    /// equal to null are pruned by GetNearest and by AbilityController.Save.
    /// </summary>
    public static List<AbilityContainer> abilityContainers = new List<AbilityContainer>();
    /// <summary>
    /// True between OnBeginDrag and OnEndDrag of any token; AbilityController fades the drag sound
    /// on it.
    /// </summary>
    public static bool draging = false;

    public string abilityName;
    public Outline shineObj;
    /// <summary>
    /// Cap on this token's links; MakeConnection refuses a new link when either side is at its cap,
    /// while LOAD_MakeConnection does not check it.
    /// </summary>
    public int maxConnection;
    /// <summary>
    /// Set by a right-button drag so that OnEndDrag knows to attempt a link.
    /// </summary>
    private bool tryToMakeConnect = false;
    /// <summary>
    /// Last helper-line end point, shared by all tokens; each token's Update compares it with its
    /// own position to keep or drop its highlight.
    /// </summary>
    public static Vector2 mousePosition = Vector2.zero;


    /// <summary>
    /// One side of a link: the other token, the LineRenderer both sides share, and whether this
    /// side created it. The creating side drives point 0 of the line and the other side drives
    /// point 1.
    /// </summary>
    public class ConnectionData
    {
        public AbilityContainer pair;
        public LineRenderer line;
        public bool start;

        public ConnectionData(AbilityContainer abilityContainer, LineRenderer lineRenderer, bool endOrStart)
        {
            pair = abilityContainer;
            line = lineRenderer;
            start = endOrStart;
        }
    }   
    /// <summary>
    /// Links of this token. DestroyAbility sets it to null, so nothing that reads it can run on the
    /// token afterwards.
    /// </summary>
    public List<ConnectionData> connectionDatas = new List<ConnectionData>();
    [HideInInspector]
    public RectTransform rectTransform;
    public GameObject tip;

    private bool initialized = false;
    private void Awake()
    {
        // Runs Initialize early; its flag lets CreateAbility call it again after positioning
        // without effect.
        Initialize();
    }

    /// <summary>
    /// Registers the token once: a second call returns at once, so Awake and the explicit call from
    /// AbilityController.CreateAbility together still give one ID and one registry entry. The
    /// null-conditional calls do nothing when no controller instance or listener exists yet.
    /// </summary>
    public void Initialize()
    {
        if (initialized) return;
        initialized = true;

        lastID++;
        ID = "ability: " + lastID;
        abilityContainers.Add(this);
        rectTransform = GetComponent<RectTransform>();
        AbilityController.Instance?.OnGraphChange?.Invoke();
    }

    private void Update()
    {
        // Drops the highlight unless the right button is held and the shared helper point lies
        // within 120 units, the same radius GetNearest uses. Only tokens near the current helper
        // end keep shining.
        if (!Input.GetMouseButton(1) || Vector2.Distance(mousePosition, rectTransform.anchoredPosition) > 120)
        {
            StopShine();
        }
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        // A left click snaps the token's centre to the cursor and moves its line ends with it.
        if (Input.GetMouseButton(0))
        {
            rectTransform.anchoredPosition = LineControl.Instance.GetMousePosition();
            MoveAllLines();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (Input.GetMouseButton(0))
        {
            rectTransform.anchoredPosition = LineControl.Instance.GetMousePosition();
            MoveAllLines();
            // Releasing within 500 units of the abyss centre deletes the token in OnEndDrag, so
            // the zone is shown as a warning while the token is inside that radius.
            if (Vector2.Distance(rectTransform.anchoredPosition, AbilityController.Instance.abyssZoneRect.anchoredPosition) < 500)
            {
                AbilityController.Instance.ShowAbyss();
            }
            else
            {
                AbilityController.Instance.DontShowAbyss();
            }
        }
        else if (Input.GetMouseButton(1))
        {
            // HelperLine returns the helper's end point. It goes into the shared field so that
            // other tokens' Update calls can judge their highlight.
            tryToMakeConnect = true;
            mousePosition = LineControl.Instance.HelperLine(rectTransform);
            AbilityContainer near = GetNearest(mousePosition, 120);
            if (near != null)
            {
                near.Shine();
            }
        }
        else
        {
            // Any other button state plays the Nothing clip on each drag event.
            AbilityController.Instance.endDragEffect.PlayOneShot(AbilityController.Instance.audioDictionary.Find("Nothing"));
        }
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        draging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Hides the abyss whether or not the token is dropped into it.
        draging = false;
        AbilityController.Instance.DontShowAbyss();
        if (tryToMakeConnect)
        {
            tryToMakeConnect = false;

            // Recomputes the helper end point at release and links to the nearest token within 120
            // units; if none is in range, the Nothing clip plays.
            Vector2 helperPos = LineControl.Instance.HelperLine(rectTransform);
            AbilityContainer near = GetNearest(helperPos, 120);
            if (near != null)
            {
                MakeConnection(near);
            }
            else
            {
                AbilityController.Instance.endDragEffect.PlayOneShot(AbilityController.Instance.audioDictionary.Find("Nothing"));
            }
        }

        // Uses the same 500-unit radius as OnDrag. The destroy runs after any link attempt, so a
        // link made in this release is torn down along with the token.
        if (Vector2.Distance(rectTransform.anchoredPosition, AbilityController.Instance.abyssZoneRect.anchoredPosition) < 500)
        {
            Debug.Log("DESTROY ME");
            DestroyAbility(true);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        tip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        tip.SetActive(false);
    }
    /// <summary>
    /// Hides the tip whenever the token is disabled, so a tip shown by OnPointerEnter does not stay
    /// on screen.
    /// </summary>
    private void OnDisable()
    {
        tip.SetActive(false);
    }
    /// <summary>
    /// Toggles a link with the given token. When neither side lists the other, a link is added to
    /// both lists with one shared line, provided both are below maxConnection. For example, with
    /// maxConnection 2 and two links already here, nothing happens. When both sides list each
    /// other, both entries are removed. If only one side holds an entry, nothing changes.
    /// </summary>
    public void MakeConnection(AbilityContainer nearAbilityContainer)
    {
        Debug.Log(nearAbilityContainer);
        if (nearAbilityContainer == null) return;
        ConnectionData connectionNear = nearAbilityContainer.GetConnectivity(this);
        ConnectionData connection = GetConnectivity(nearAbilityContainer);
       
        if(connection == null && connectionNear == null)
		{
            if(connectionDatas.Count >= maxConnection || nearAbilityContainer.connectionDatas.Count >= nearAbilityContainer.maxConnection)
            {
                return;
            }
            AbilityController.Instance.endDragEffect.PlayOneShot(AbilityController.Instance.audioDictionary.Find("Connect"));

            LineRenderer line = LineControl.Instance.CreateLine(this, nearAbilityContainer);
            connectionDatas.Add(new ConnectionData(nearAbilityContainer, line, true));
            nearAbilityContainer.connectionDatas.Add(new ConnectionData(this, line, false));
            // Fired after both entries exist, so graph listeners see the link from both ends.
            AbilityController.Instance.OnGraphChange.Invoke();
            return;
        }
        if(connection != null && connectionNear != null)
		{
            AbilityController.Instance.endDragEffect.PlayOneShot(AbilityController.Instance.audioDictionary.Find("Disconect"), 0.4f);
            // Each side drops only its own entry, so both calls are needed to keep the two lists
            // in step.
            DestroyConnection(nearAbilityContainer);
            nearAbilityContainer.DestroyConnection(this);
            AbilityController.Instance.OnGraphChange.Invoke();
        }
    }

    /// <summary>
    /// Builds a link during AbilityController.Load with no cap, sound or OnGraphChange. Nothing
    /// happens when either side already lists the other, so a link saved in both nodes' connection
    /// lists is built once.
    /// </summary>
    public void LOAD_MakeConnection(AbilityContainer pair)
    {
        Debug.Log(pair);

        if (pair.CheckConnectivity(this)) return;
        if (this.CheckConnectivity(pair)) return;

        LineRenderer line = LineControl.Instance.CreateLine(this, pair);
        connectionDatas.Add(new ConnectionData(pair, line, true));
        pair.connectionDatas.Add(new ConnectionData(this, line, false));
    }

    /// <summary>
    /// Removes the first entry whose pair is the given token and deletes its line through
    /// LineControl; with no match it does nothing. Only this token's list is edited, so callers
    /// handle the other side.
    /// </summary>
    public void DestroyConnection(AbilityContainer pair)
    {
        for(int i = 0; i < connectionDatas.Count; i++)
        {
            if(connectionDatas[i].pair == pair)
            {
                if(connectionDatas[i].line != null)
                {
                    LineControl.Instance.DeleteLine(connectionDatas[i].line);
                }
                connectionDatas.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Tears down the token. Each linked partner drops its entry and the shared line, then this
    /// token leaves the registry, its GameObject is destroyed and the graph event fires. With
    /// byAbyss set, a sound plays and a reward follows: a speed token under the stepBuff shop buff
    /// is replaced by a random one of four abilities; any other token adds money and records its
    /// name in destroyedAbilites.
    /// </summary>
    public void DestroyAbility(bool byAbyss)
    {
        // This token's own list is not edited here, so the index loop stays valid while partners
        // edit theirs.
        for (int i = 0; i < connectionDatas.Count; i++)
        {
            if (connectionDatas[i].line != null)
            {
                connectionDatas[i].pair.DestroyConnection(this);
            }
        }

        connectionDatas = null;
        abilityContainers.Remove(this);
        Destroy(gameObject);
        // Runs after removal from the registry, so a recomputed graph no longer counts this token.
        AbilityController.Instance.OnGraphChange?.Invoke();
        if (byAbyss)
        {
            SoundController.Instance.PlaySound("AbyssDelete");
            if (abilityName == "speed" && (bool)AbilityController.Instance.shopBuffs["stepBuff"])
            {
                List<string> newAbilities = new List<string>();
                newAbilities.Add("maxHealth");
                newAbilities.Add("armor");
                newAbilities.Add("attackPower");
                newAbilities.Add("range");

                int rand = Random.Range(0, newAbilities.Count);
                // The early return skips the money and the destroyedAbilites record; CreateAbility
                // returns null and spawns nothing when the board is full.
                AbilityController.Instance.CreateAbility(newAbilities[rand]);
                return;
            }
            // Uses integer division: at wave 7 the reward is 10 + 3 = 13.
            Shop.AddMoney(10 + WaveController.Instance.wave / 2);
            AbilityController.Instance.destroyedAbilites.Add(abilityName);
        }
    }

    /// <summary>
    /// Each DestroyAbility call removes index 0 from the registry, so the loop ends when the list
    /// is empty. Passing false means no sounds or rewards.
    /// </summary>
    public static void DestroyAllAbility()
    {
        while (abilityContainers.Count > 0)
        {
            abilityContainers[0].DestroyAbility(false);
        }

        abilityContainers.Clear();
    }

    /// <summary>
    /// Start sides write point 0 and partner sides write point 1, so after a move both ends of each
    /// line follow their tokens.
    /// </summary>
    public void MoveAllLines()
    {
        foreach (ConnectionData connection in connectionDatas)
        {
            if (connection.start)
            {
                connection.line.SetPosition(0, rectTransform.anchoredPosition);
            }
            else
            {
                connection.line.SetPosition(1, rectTransform.anchoredPosition);
            }
        }
    }

    /// <summary>
    /// Scans the registry for the other token closest to a point. Entries whose objects Unity has
    /// destroyed compare equal to null; they are removed, and i is stepped back so no entry is
    /// skipped. The best candidate is returned only within maxDistance: with the closest at 90 and
    /// a limit of 120 it is returned, and at 150 the result is null. A registry with no other token
    /// gives null.
    /// </summary>
    public AbilityContainer GetNearest(Vector2 positon, float maxDistance)
    {
        // Starts at a huge value so that the first candidate found becomes the best.
        float bestDistance = 10000000000;
        AbilityContainer best = null;
        for (int i = 0; i < abilityContainers.Count; i++)
        {
            if (abilityContainers[i] == this) continue;
            if (abilityContainers[i] == null)
            {
                abilityContainers.RemoveAt(i);
                i--;
                continue;
            }
            float distance = Vector2.Distance(abilityContainers[i].rectTransform.anchoredPosition, positon);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = abilityContainers[i];
            }
        }
        if (bestDistance > maxDistance)
        {
            return null;
        }
        return best;
    }

    /// <summary>
    /// Returns this token's first entry for the given token, or null. MakeConnection calls it on
    /// both sides to tell the link, unlink and one-sided cases apart.
    /// </summary>
    public ConnectionData GetConnectivity(AbilityContainer abilityContainer)
    {
        foreach (ConnectionData connection in connectionDatas)
        {
            if (connection.pair == abilityContainer)
            {
                return connection;
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as GetConnectivity, reduced to a yes or no.
    /// </summary>
    public bool CheckConnectivity(AbilityContainer abilityContainer)
    {
        foreach (ConnectionData connection in connectionDatas)
        {
            if (connection.pair == abilityContainer)
            {
                return true;
            }
        }
        return false;
    }

    public void Shine()
    {
        shineObj.enabled = true;
    }

    public void StopShine()
    {
        shineObj.enabled = false;
    }
    /// <summary>
    /// Looks up a token by ID with a linear search, as used when restoring saved links. On a miss
    /// it logs the wanted ID plus every registered ID and returns null.
    /// </summary>
    public static AbilityContainer Find(string id)
	{
		foreach (AbilityContainer ability in AbilityContainer.abilityContainers) {
            
            if (ability.ID == id) {
                return ability;
            }
        }
        string error = "Ability not found: " + id + "\n";

        foreach (AbilityContainer ability in AbilityContainer.abilityContainers) {
            error += ability.ID +"\n"; 
        }
        Debug.Log(error);
        return null;
    }
}
