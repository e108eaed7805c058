using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content
{
    /// <summary>
    /// Keeps track of the cluster the pointer last entered (the current cluster): it draws that
    /// cluster's web of lines to its points and removes the web of the one before. Cluster
    /// renderers are made under this object.
    /// </summary>
    public class ClusterController : MonoBehaviour
    {
        /// <summary>The cluster the pointer last entered; null for none.</summary>
        public ClusterElement CurrentCluster { get; private set; }

        /// <summary>
        /// Starts with no current cluster.
        /// </summary>
        public void Init()
        {
            CurrentCluster = null;
        }

        /// <summary>
        /// Makes the given cluster the current one.
        /// </summary>
        public void SetUser(ClusterElement cluster)
        {
            if (CurrentCluster == cluster)
            {
                return;
            }
            if (CurrentCluster?.Visualizer != null)
            {
                CurrentCluster.Visualizer.DisabeClusterWeb();
            }
            CurrentCluster = cluster;
            if (cluster?.Visualizer != null)
            {
                cluster.Visualizer.EnableClusterWeb();
            }
        }
    }
}
