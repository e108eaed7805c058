using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Animation
{
    /// <summary>
    /// Logs every frame while the collider's bounds contain the point. The point is read once in
    /// Start, so later moves of m_NewTransform are ignored.
    /// </summary>
    public class BoundsContainsPoint : MonoBehaviour
    {
        public Transform m_NewTransform;
        Collider m_Collider;
        Vector3 m_Point;
        // Start is called before the first frame update
        void Start()
        {
            // Get the Collider
            m_Collider = GetComponent<Collider>();
            // Fixed at Start: the check below always uses this position.
            m_Point = m_NewTransform.position;
        }

        // Update is called once per frame
        void Update()
        {
            //Check if the bounding box contains the point
            if (m_Collider.bounds.Contains(m_Point))
            {
                Debug.Log("Bounds contain the point : " + m_Point);
            }
        }
    }
}
