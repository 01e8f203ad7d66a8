/*
 * Each frame, moves the tip to the corner of its container that faces the screen center. It flips
 * the signs of the tip's anchored coordinates by which side of the center the container's screen
 * position lies on.
 */
using UnityEngine;

public class MiddleContainer : MonoBehaviour
{
    [SerializeField]
    private RectTransform tip;

    [SerializeField]
    private Canvas canvas;

    private RectTransform parentRect;

    void Start()
    {
        parentRect = GetComponent<RectTransform>();

        if (tip == null)
            tip = transform.Find("Tip").GetComponent<RectTransform>();

        if (canvas == null)
            canvas = GetComponentInParent<Canvas>();

        UpdateTipPosition();
    }

    void Update()
    {
        UpdateTipPosition();
    }

    void UpdateTipPosition()
    {
        Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);

        Vector2 parentScreenPos = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, parentRect.position);

        Vector2 tipAnchoredPosition = tip.anchoredPosition;

        // The tip keeps its distance but points back toward the center: a tip at (30, -20) on a
        // container in the upper right becomes (-30, -20), while one in the lower left becomes
        // (30, 20).
        if (parentScreenPos.x > screenCenter.x)
            tipAnchoredPosition.x = -Mathf.Abs(tipAnchoredPosition.x);
        else
            tipAnchoredPosition.x = Mathf.Abs(tipAnchoredPosition.x);

        if (parentScreenPos.y > screenCenter.y)
            tipAnchoredPosition.y = -Mathf.Abs(tipAnchoredPosition.y);
        else
            tipAnchoredPosition.y = Mathf.Abs(tipAnchoredPosition.y);

        tip.anchoredPosition = tipAnchoredPosition;
    }
}
