/*
 * An empty component with no members of its own.
 */
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class BlocksPlayerSpawn : MonoBehaviour
    {
        
    }
}
