using UnityEngine;

/// <summary>
/// Shows one panel at a time and pauses the game while one is open. blockChange holds the current
/// state against SetActiveCanvas and DisableCanvases.
/// </summary>
public class UICanvasController : MonoBehaviour
{
    public static UICanvasController Instance;

    [SerializeField] private GameObject[] canvases;

    /// <summary>
    /// Index of the open panel in canvases, -1 when none is open.
    /// </summary>
    public int curActiveCanvas = -1;
    public bool blockChange;

    private void Awake()
    {
        Instance = this;
    }

    public void SetActiveCanvas(string canvasName)
    {
        if (blockChange)
        {
            return;
        }
        SetActiveCanvas_IgnoreBlock(canvasName);
    }

    public void SetActiveCanvas_IgnoreBlock(string canvasName)
    {
        // An item whose drag the change cuts off goes back to a holder. Called before any panel
        // wakes, so that items waking for the first time snap in their own Start.
        DragNDrop.CheckUnDoneDrag();
        for (int i = 0; i < canvases.Length; i++)
        {
            canvases[i].SetActive(canvases[i].name == canvasName);
            if (canvases[i].name == canvasName)
            {
                curActiveCanvas = i;
            }
        }
        Time.timeScale = 0;
    }

    public void DisableCanvases()
    {
        if (blockChange)
        {
            return;
        }
        DragNDrop.CheckUnDoneDrag();
        foreach (GameObject canvas in canvases)
        {
            canvas.SetActive(false);
        }
        curActiveCanvas = -1;
        Time.timeScale = 1;
    }
}
