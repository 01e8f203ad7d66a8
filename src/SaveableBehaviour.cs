using UnityEngine;

namespace LanbeRa.Umbracide.SaveLoad
{
    public delegate object SaveHandler();
    public delegate bool BlockDelegate();

    /// <summary>
    /// A component whose state goes into the file of the SaveLoadManager named managerName. Its data
    /// is saved and looked up under the component's type name.
    /// </summary>
    public abstract class SaveableBehaviour<T> : MonoBehaviour where T : class
    {
        [SerializeField]
        protected string managerName = "SaveLoad_Game";

        /// <summary>
        /// Load runs before PostLoadAwake, so a subclass that sets its Instance there is not yet
        /// reachable through it while loading.
        /// </summary>
        private void Awake()
        {
            SaveLoadManager manager = SaveLoadManager.Find(managerName);
            string id = GetType().Name;
            manager.Subscribe(id, Save);
            T data = manager.GetSavedData<T>(id);
            if (data != null)
            {
                Load(data);
            }
            PostLoadAwake();
        }

        public abstract object Save();
        public abstract void Load(object data);
        public abstract void PostLoadAwake();
    }
}
