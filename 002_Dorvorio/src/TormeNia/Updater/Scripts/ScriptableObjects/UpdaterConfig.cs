/*
 * Asset holding the updater's storage account settings, a development container name and the path
 * of the scene to build, created from the editor's asset menu.
 */
using UnityEngine;

namespace TormeNia.Updater.Scripts.ScriptableObjects
{
    [CreateAssetMenu(menuName = "Dorrevia/Updater/UpdaterConfig", fileName = "UpdaterConfig")]
    public class UpdaterConfig : ScriptableObject
    {
        
        [Header("Azure Storage Service")]
        public string StorageAccount;
        public string AccessKey;
        public string BaseUrl;

        [Space]
        public string ContainerDev;

        [Header("Scene to build")]
        public string ScenePath;
    }
}
