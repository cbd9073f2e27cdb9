/*
 * Handles a networked player's death and respawn. On the server, Kill sets the replicated dead
 * flag, tells clients to spawn death effects, parks the body 200 units below where it died, drops
 * scrap at the death spot, and after m_DeathCameraDuration seconds moves the body to a spawn
 * point. The teleport coroutine repeats each frame until the transform has landed, and only then
 * clears the dead flag unless told to keep it. The local player's Update reads the flag to point
 * the camera at the death effects while dead and release it once alive.
 */
using System;
using System.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using torvavan.headshot.Game;
using torvavan.headshot.Player.Farts;
using torvavan.headshot.Player.Boosting;

namespace torvavan.headshot.Player
{
    public class PlayerLife : NetworkBehaviour
    {
        public PlayerDeathEffects m_DeathEffectsPrefab;
        public NetworkTransform m_NetworkTransform;
        public ShootControls m_ShootControl;
        public PlayerControls m_PlayerControls;
        public PlayerData m_PlayerData;
        public CharacterController m_Body;
        public CameraFocus m_CameraFocusPrefab;
        public FartsIfNotMoving m_FartsIfNotMoving;
        public Sniffer m_Sniffer;
        public Scrap m_ScrapPrefab;

        public float m_DeathCameraDuration = 5;

        /// <summary>
        /// Only the server writes this flag. It also guards Kill and RespawnPlayer against running
        /// while a death or respawn is under way, and it is cleared only by
        /// KeepTryingToMovePlayerToPoint when isStillDead is false.
        /// </summary>
        NetworkVariable<bool> m_IsDead = new NetworkVariable<bool>(
            false,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server
        );

        PlayerDeathEffects m_DeathFxInstance;

        CameraFocus m_CameraFocusInstance;

        public bool IsDead
        {
            get => m_IsDead.Value;
        }

        /// <summary>
        /// Acts only on the server and only once per life, so repeated calls while dead do nothing;
        /// the killer is passed on to RoundManager.
        /// </summary>
        public void Kill(NetworkObject killer)
        {
            if (IsServer && !m_IsDead.Value)
            {
                m_IsDead.Value = true;

                EnsureDeathFxDoesntDestructBeforeDeathCameraCompletes();

                if (m_DeathEffectsPrefab != null)
                {
                    SpawnDeathFxClientRpc(
                        m_DeathEffectsPrefab.GetDeathSoundIndex()
                    );
                }

                // Captured before the teleport moves the transform away, because the scrap
                // callback needs the original spot.
                Vector3 deathPosition = transform.position;
                Quaternion deathRotation = transform.rotation;

                // The target is the player's own transform shifted 200 units down; isStillDead
                // keeps the flag set while hidden, and scrap appears only after the move has
                // taken.
                MovePlayerToPoint(m_NetworkTransform.transform, Vector3.up * -200, isStillDead: true, onMoved: () => {
                    SpawnScrap(deathPosition, deathRotation);
                });
                m_Sniffer.Reset();

                m_ShootControl.ResetShot();

                // After the delay the body goes to a spawn point, and that move clears the dead
                // flag.
                StartCoroutine(RespawnAfterDelay());

                RoundManager.instance?.PlayerKilled(NetworkObject, killer);
            }
        }

        /// <summary>
        /// With default settings only the owning client may call this; the player is recorded as
        /// its own killer.
        /// </summary>
        [ServerRpc]
        public void SuicideServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }

            Kill(NetworkObject);
        }

        /// <summary>
        /// The flag is set here so that the move to a spawn point, which clears it, acts as a full
        /// respawn; a player who is already dead is left to the pending respawn.
        /// </summary>
        public void RespawnPlayer()
        {
            if (IsServer && !m_IsDead.Value)
            {
                m_IsDead.Value = true;

                HandleRespawnPlayer();
            }
        }

        /// <summary>
        /// Only the local player's camera is touched, and both helpers do nothing when already in
        /// the wanted state, so calling them each frame is cheap.
        /// </summary>
        void Update()
        {
            if (IsLocalPlayer)
            {
                if (m_IsDead.Value)
                {
                    EnsureCameraIsFocusedOnCorpse();
                }
                else if (!m_IsDead.Value)
                {
                    EnsureCameraFocusIsReturnedToNormal();
                }
            }
        }

        [ClientRpc]
        void SpawnDeathFxClientRpc(int soundIndex)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }

            // A client's prefab is its own, so its minimum duration is raised here as well.
            EnsureDeathFxDoesntDestructBeforeDeathCameraCompletes();
            // Kept so that EnsureCameraIsFocusedOnCorpse can attach the camera to it.
            m_DeathFxInstance = Instantiate(m_DeathEffectsPrefab, transform.position, transform.rotation);

            // The sound index is chosen by the server and passed in, so every client plays the
            // same death sound.
            m_DeathFxInstance.Init(m_PlayerData.m_Colour.Value, soundIndex, true);
        }

        void HandleRespawnPlayer()
        {
            PlayerSpawnPoint playerSpawnPoint = PlayerSpawner.instance.GetNextSpawnPoint();

            m_Sniffer.Reset();

            m_ShootControl.ResetShot();
            m_PlayerControls.ResetSlide();

            MovePlayerToPoint(playerSpawnPoint.transform);
        }

        IEnumerator RespawnAfterDelay()
        {
            yield return new WaitForSeconds(m_DeathCameraDuration);

            HandleRespawnPlayer();

            // Runs after the respawn move has started, so the booster is downgraded once per
            // death.
            m_ShootControl.m_Booster.Downgrade(false);
        }

        /// <summary>
        /// With m_DeathCameraDuration at 5, the minimum becomes at least 6, one second longer than
        /// the death camera.
        /// </summary>
        void EnsureDeathFxDoesntDestructBeforeDeathCameraCompletes()
        {
            // Ensure death FX don't have the camera end before death
            // camera has the chance to focus on the corpse
            m_DeathEffectsPrefab.m_MinDuration = Mathf.Max(
                m_DeathCameraDuration + 1,
                m_DeathEffectsPrefab.m_MinDuration
            );
        }

        void MovePlayerToPoint(
            Transform target,
            Vector3 offset = default,
            bool isStillDead = false,
            Action onMoved = null
        ) {
            StartCoroutine(
                KeepTryingToMovePlayerToPoint(
                    target.position + offset,
                    target.rotation,
                    target.localScale,
                    isStillDead,
                    onMoved
                )
            );
        }

        IEnumerator KeepTryingToMovePlayerToPoint(
            Vector3 position,
            Quaternion rotation,
            Vector3 scale,
            bool isStillDead = false,
            Action onMoved = null
        ) {
            // Waiting till the values internally were updated requires at least one tick.
            
            // Also, checking if the current position is near the target position
            // because the update might somehow fail

            float epsilon = 0.1f;
        
            Vector3 diff;

            do
            {
                m_NetworkTransform.Teleport(position, rotation, scale);
                
                yield return null;

                // Loops while the squared distance is at least 0.1, so it stops once the body is
                // within about 0.32 units of the target.
                diff = m_NetworkTransform.transform.position - position;
            } while (diff.sqrMagnitude >= epsilon);

            // This coroutine runs on the server, which is the only side allowed to write the flag.
            if (!isStillDead)
            {
                m_FartsIfNotMoving.Reset();
                m_IsDead.Value = false;
            }

            onMoved?.Invoke();
        }

        void EnsureCameraIsFocusedOnCorpse()
        {
            // If the death effects have not reached this client yet, nothing is created and the
            // next frame tries again.
            if (m_CameraFocusInstance == null && m_DeathFxInstance != null)
            {
                m_CameraFocusInstance = CameraFocus.Create(m_CameraFocusPrefab);
                m_CameraFocusInstance.Attach(
                    m_DeathFxInstance.transform,
                    0.5f * Vector3.up
                );
            }
        }

        void EnsureCameraFocusIsReturnedToNormal()
        {
            if (m_CameraFocusInstance != null)
            {
                m_CameraFocusInstance.Detach();
                m_CameraFocusInstance = null;
            }
        }

        void SpawnScrap(Vector3 position, Quaternion rotation)
        {
            // Scrap is network-spawned, so only the server creates it and clients receive it
            // through the spawn.
            if (IsServer)
            {
                Scrap scrap = Instantiate(m_ScrapPrefab, position, rotation);

                scrap.GetComponent<NetworkObject>().Spawn();
            }
        }
    }
}
