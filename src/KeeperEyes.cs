using UnityEngine;
using UnityEngine.UI;

public class KeeperEyes : MonoBehaviour
{
    // =================== ОСНОВНЫЕ НАСТРОЙКИ ===================
    
    [Header("Offest")]
    [SerializeField] private float maxOffsetX = 25f;
    
    /// <summary>
    /// Maximum travel in canvas units when the cursor sits at the top or bottom screen edge.
    /// </summary>
    [SerializeField] private float maxOffsetY = 15f;
    
    [Header("Required objects")]
    [SerializeField] private RectTransform eyes;

    /// <summary>
    /// Freezes the eyes where they are; the smoothing state keeps its last value.
    /// </summary>
    [SerializeField] private bool stop;
    
    [Header("Additional settings")]
    [SerializeField] private float smoothSpeed = 10f;
    
    [SerializeField] private bool useSmoothing = true;
    
    // Вспомогательные переменные
    private RectTransform canvasRectTransform;
    /// <summary>
    /// Only this field is used for smoothing; both eyes move together through the single eyes
    /// transform.
    /// </summary>
    private Vector2 currentLeftEyeOffset;
    private Vector2 currentRightEyeOffset;
    
    void Start()
    {
        // Находим Canvas родительский объект
        Canvas parentCanvas = GetComponentInParent<Canvas>();
        if (parentCanvas != null)
        {
            canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        }
        else
        {
            Debug.LogError("KeeperEyes: Не удалось найти Canvas в родительских объектах!");
        }
        
        // Инициализируем текущие смещения
        if (eyes != null)
        {
            // Seeds the right-eye field, but smoothing starts from currentLeftEyeOffset at zero,
            // so with a nonzero start position the eyes glide in from the origin.
            currentRightEyeOffset = eyes.anchoredPosition;
        }
    }
    
    void Update()
    {
        if (stop)
        {
            return;
        }

        if (eyes == null)
        {
            Debug.LogWarning("KeeperEyes: No eyes!");
            return;
        }
        
        // Получаем позицию курсора относительно центра экрана
        Vector2 mousePosition = Input.mousePosition;
        // Cursor offset is divided by half the screen size, giving -1..1 per axis; clamping holds
        // it there when the cursor is off-screen. On a 1920-wide screen, x = 1440 gives 0.5, times
        // 25 = 12.5.
        Vector2 screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Vector2 mouseOffsetFromCenter = mousePosition - screenCenter;
        
        // Нормализуем смещение относительно размера экрана
        Vector2 normalizedOffset = new Vector2(
            Mathf.Clamp(mouseOffsetFromCenter.x / (Screen.width / 2f), -1f, 1f),
            Mathf.Clamp(mouseOffsetFromCenter.y / (Screen.height / 2f), -1f, 1f)
        );
        
        // Вычисляем смещение для каждого глаза
        Vector2 eyeOffset = new Vector2(
            normalizedOffset.x * maxOffsetX,
            normalizedOffset.y * maxOffsetY
        );
        
        if (useSmoothing)
        {
            // ПЛАВНОЕ СЛЕДОВАНИЕ
            MoveEyeWithSmoothing(eyes, ref currentLeftEyeOffset, eyeOffset);
        }
        else
        {
            // МГНОВЕННОЕ СМЕЩЕНИЕ
            MoveEyeInstantly(eyes, eyeOffset);
        }
    }
    
    /// <summary>
    /// Перемещает глаз с плавным следованием
    /// </summary>
    private void MoveEyeWithSmoothing(RectTransform eye, ref Vector2 currentOffset, Vector2 targetOffset)
    {
        if (eye == null) return;
        
        // Плавно интерполируем текущее смещение к целевому
        currentOffset = Vector2.Lerp(currentOffset, targetOffset, Time.unscaledDeltaTime * smoothSpeed);
        
        // Применяем смещение
        eye.anchoredPosition = currentOffset;
    }
    
    /// <summary>
    /// Перемещает глаз без сглаживания (мгновенный переход)
    /// </summary>
    private void MoveEyeInstantly(RectTransform eye, Vector2 targetOffset)
    {
        if (eye == null) return;
        
        eye.anchoredPosition = targetOffset;
    }
    
    /// <summary>
    /// Публичный метод для установки смещения во время выполнения
    /// </summary>
    public void SetMaxOffsets(float newMaxX, float newMaxY)
    {
        // Negative limits are clamped to zero so the eyes cannot invert against the cursor.
        maxOffsetX = Mathf.Max(0f, newMaxX);
        maxOffsetY = Mathf.Max(0f, newMaxY);
    }
    
    /// <summary>
    /// Включает/выключает плавное следование
    /// </summary>
    public void SetSmoothing(bool enable)
    {
        useSmoothing = enable;
    }
    
    /// <summary>
    /// Сбрасывает смещение на ноль
    /// </summary>
    public void ResetEyes()
    {
        if (eyes != null)
        {
            eyes.anchoredPosition = Vector2.zero;
            // Resetting the smoothing state as well stops the next Update from gliding back from
            // the old offset.
            currentLeftEyeOffset = Vector2.zero;
        }
    }
}
