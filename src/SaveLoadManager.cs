using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using LanbeRa.Umbracide.SaveLoad;

/// <summary>
/// Registers itself in Managers on Awake and leaves on OnDestroy, so Find only sees live managers.
/// The save file maps each subscriber id to whatever object its handler returns.
/// </summary>
public class SaveLoadManager : MonoBehaviour
{
    // Список всех активных менеджеров сохранений
    public static List<SaveLoadManager> Managers = new();

    // Путь к файлу сохранения (внутри папки saves в StreamingAssets)
    public string saveName = "saves/save001.json";

    /// <summary>
    /// Checked in order before every Save; the first blocker returning true cancels the whole save
    /// and nothing is written.
    /// </summary>
    public List<BlockDelegate> saveBlockers { get; private set; } = new();

    // Словарь делегатов для сохранения данных, ключ - id компонента
    private Dictionary<string, SaveHandler> saveHandlers = new();

    // Загруженные сохранённые данные (id -> данные)
    private Dictionary<string, object> savedData = new();

    // UI кнопки для новой/продолжения игры
    [SerializeField]
    private GameObject continueButton;
    [SerializeField]
    private GameObject newGameButton;

    /// <summary>
    /// When set, Save and Load return at once and GetSavedData always returns default.
    /// </summary>
    public bool dontSave = false;

    public void Awake()
    {
        // Регистрируем менеджер в общем списке
        Managers.Add(this);
        // Проверяем, есть ли файл сохранения и меняем состояние кнопок UI
        if (SaveExists())
        {
            if (continueButton)
            {
                continueButton.SetActive(true);
            }
            if (newGameButton)
            {
                newGameButton.SetActive(false);
            } 
        }
        else
        {
            if (continueButton)
            {
                continueButton.SetActive(false);
            }
            if (newGameButton)
            {
                newGameButton.SetActive(true);
            }
        }
    }

    private void OnDestroy()
    {
        // При уничтожении компонента убираем его из списка
        Managers.Remove(this);
    }

    /// <summary>
    /// Saves on quit, so blockers and dontSave also decide whether progress survives closing the
    /// game.
    /// </summary>
    private void OnApplicationQuit()
    {
        Save();
    }

    public void AddBlocker(BlockDelegate block)
    {
        saveBlockers.Add(block);
    }

    // Метод сохранения: собирает данные от подписанных обработчиков и записывает файл
    public void Save()
    {
        if (dontSave)
        {
            return;
        }

        foreach (var saveBlocker in saveBlockers)
        {
            if (saveBlocker())
            {
                Debug.Log("Save blocked!");
                return;
            }
        }

        // With no handlers subscribed there is nothing to save, and the file is left as it is.
        if (saveHandlers.Count == 0)
        {
            return;
        }

        // Cleared before collecting, so ids whose handlers were unsubscribed drop out of the next
        // file instead of carrying over from the last load.
        savedData.Clear();

        // Для каждого обработчика вызываем сохранение и записываем результат в словарь
        foreach (var kvp in saveHandlers)
        {
            string id = kvp.Key;
            var data = kvp.Value.Invoke();

            savedData[id] = data;
        }

        // Получаем полный путь к файлу сохранения
        string savePath = Path.Combine(Application.streamingAssetsPath, saveName);

        // The save path holds a subfolder ("saves/..."), which must exist before WriteAllBytes or
        // the write throws.
        string dir = Path.GetDirectoryName(savePath);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Сериализуем словарь в JSON и записываем в файл
        string json = JsonConvert.SerializeObject(savedData);
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        File.WriteAllBytes(savePath, bytes);
    }

    // Метод загрузки: читает JSON файл и восстанавливает словарь данных
    public void Load()
    {
        if (dontSave)
        {
            return;
        }

        // Получаем полный путь к файлу сохранения
        string loadPath = Path.Combine(Application.streamingAssetsPath, saveName);

        if (!File.Exists(loadPath))
        {
            return;
        }

        byte[] bytes = File.ReadAllBytes(loadPath);
        string json = Encoding.UTF8.GetString(bytes);

        // Десериализуем JSON в словарь id -> данные
        savedData = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new();
    }

    // Метод для подписки обработчика сохранения с уникальным id
    public void Subscribe(string id, SaveHandler handler)
    {
        // A duplicate id replaces the earlier handler, so only the last subscriber's data is saved
        // under that id.
        if (saveHandlers.ContainsKey(id))
        {
            Debug.LogWarning($"Save handler with id '{id}' already exists. Replacing.");
            saveHandlers[id] = handler;
        }
        else
        {
            saveHandlers.Add(id, handler);
        }
    }

    // Метод для отписки обработчика по id
    public void Unsubscribe(string id)
    {
        if (saveHandlers.ContainsKey(id))
        {
            saveHandlers.Remove(id);
        }
    }

    // Получение сохранённых данных для компонента по id и типу T
    public T GetSavedData<T>(string id) where T : class
    {
        // An empty dictionary triggers a lazy load, so the file is read on the first request. If
        // the file is missing or empty, every call retries the load.
        if (savedData.Count == 0)
        {
            Load();
        }

        if (dontSave)
        {
            return default;
        }

        if (savedData.ContainsKey(id))
        {
            // The loaded value is a generic JSON object; serializing it and deserializing as T
            // converts it to the caller's type.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(savedData[id]));
        }
        else
        {
            Debug.LogWarning($"No saved data found for id '{id}'");
            return default;
        }
    }

    // Удаление файла сохранения (например, при новом запуске игры)
    public void DeleteSave()
    {
        // Handlers are dropped too, otherwise the quit-time Save would write the old state back
        // into a new file.
        saveHandlers.Clear();
        savedData.Clear();
        string savePath = Path.Combine(Application.streamingAssetsPath, saveName);
        if (!Directory.Exists(Path.GetDirectoryName(savePath)))
        {
            return;
        }

        if (!File.Exists(savePath))
        {
            return;
        }

        File.Delete(savePath);            
        Debug.Log("SAVE DELETED!");
    }

    // Проверка наличия файла сохранения (для активации кнопки "Продолжить")
    public bool SaveExists()
    {
        string savePath = Path.Combine(Application.streamingAssetsPath, saveName);
        if (!Directory.Exists(System.IO.Path.GetDirectoryName(savePath)))
        {
            return false;
        }

        if (!File.Exists(savePath))
        {
            return false;
        }

        return true;
    }

    // Поиск менеджера по имени
    public static SaveLoadManager Find(string name)
    {
        // Matches the GameObject name; with duplicate names the first registered manager wins.
        foreach (var manager in Managers)
        {
            if (manager.name == name)
            {
                return manager;
            }
        }
        return null;
    }
}
