/*
 * Reports whether a spawn point is free: it is blocked if any collider within m_Radius carries
 * BlocksPlayerSpawn. The radius is drawn in the editor while the point is selected.
 */
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerSpawnPoint : MonoBehaviour
    {
        public float m_Radius = 28;

        public bool CanSpawnHere()
        {
            Collider[] intersections = Physics.OverlapSphere(transform.position, m_Radius);

            foreach (Collider intersection in intersections)
            {
                if (intersection.GetComponent<BlocksPlayerSpawn>() != null)
                {
                    return false;
                }
            }

            return true;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, m_Radius);
        }
    }
}
