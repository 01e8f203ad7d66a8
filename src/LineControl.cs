/*
 * Keeps a static instance that draws LineRenderer connections between AbilityContainer UI elements
 * at their anchored positions, plus a separate helper line from an element to the cursor. Update
 * hides the helper line on every frame the right mouse button is not held, so a caller must call
 * HelperLine each frame while dragging. Mouse positions are converted into the canvas rectangle's
 * local space through the canvas camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineControl : MonoBehaviour
{
    public static LineControl Instance;

    public Vector3[] vectors = { Vector3.zero, Vector3.zero };

    public List<LineRenderer> lines;

    public GameObject linePrefab;
    public Transform linesParent;

    public LineRenderer helperLineObj;

    [SerializeField]
    Canvas myCanvas;
    [SerializeField]
    RectTransform canvasRect;


    public void Awake()
    {
        Instance = this;

        foreach (LineRenderer line in lines)
        {
            // Lines assigned in the inspector start collapsed at the origin.
            line.SetPositions(vectors);
        }
    }

    private void Update()
    {
        if (!Input.GetMouseButton(1))
        {
            StopHelping();
        }
    }

    public LineRenderer CreateLine(AbilityContainer start, AbilityContainer end)
    {
        LineRenderer line = Instantiate(linePrefab, linesParent).GetComponent<LineRenderer>();

        lines.Add(line);

        line.SetPosition(0, start.rectTransform.anchoredPosition);
        line.SetPosition(1, end.rectTransform.anchoredPosition);

        return line;
    }
    public void DeleteLine(LineRenderer line)
    {
        lines.Remove(line);
        Destroy(line.gameObject);
    }

    public Vector2 HelperLine(RectTransform rectTransform)
    {
        helperLineObj.gameObject.SetActive(true);
        helperLineObj.SetPosition(0, rectTransform.anchoredPosition);

        bool isFounded = RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, Input.mousePosition, myCanvas.worldCamera, out Vector2 value);

        // If the conversion fails, the end point keeps its previous position, but value is still
        // returned.
        if (isFounded)
            helperLineObj.SetPosition(1, value);

        return value;
    }
    public void StopHelping()
    {
        helperLineObj.gameObject.SetActive(false);
    }

    public Vector2 GetMousePosition()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, Input.mousePosition, myCanvas.worldCamera, out Vector2 value);
        return value;
    }
}
