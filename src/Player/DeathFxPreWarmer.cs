/*
 * On the local player's spawn, creates one death-effects object 100 units below the origin and
 * initialises it with blue, 0 and false.
 */
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class DeathFxPreWarmer : NetworkBehaviour
    {
        public PlayerDeathEffects m_DeathEffectsPrefab;

        public override void OnNetworkSpawn()
        {
            if (IsLocalPlayer)
            {
                var deathFx = Instantiate(m_DeathEffectsPrefab, Vector3.up * -100, Quaternion.identity);
                deathFx.Init(Color.blue, 0, false);
            }
        }
    }
}
