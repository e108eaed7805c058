/*
 * Lazily creates one TSingleton per type argument on the first read of Instance, using its
 * parameterless constructor. IsInitialized can only be set from within this assembly.
 */
namespace Dorvorio.Core.Managers.AppManagers
{
    public abstract class Singleton<TSingleton> where TSingleton : new()
    {
        private static TSingleton _instance;

        public static TSingleton Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TSingleton();
                }
                return _instance;
            }
        }
        
        public bool IsInitialized { get; internal set; }
    }
}
