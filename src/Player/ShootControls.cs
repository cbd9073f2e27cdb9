/*
 * Runs a player's head launch, called a shot. The local player sends the button state and
 * sensitivity-scaled look deltas to the server through RPCs, and the server holds all shot state
 * in NetworkVariables. Starting a shot stamps the server time, blocks body controls and activates
 * the booster. Each server frame then turns the head by the summed delta and moves the head's
 * CharacterController forward, plus however far the body moved. Head hits during a shot kill other
 * living players, subject to a cooldown and a who-shot-first check. Releasing the shot returns the
 * head to its rest pose by repeated NetworkTransform teleports.
 */
using System;
using System.Collections;
using System.Linq;
using torvavan.headshot.Game;
using torvavan.headshot.Player.Boosting;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player
{
    public class ShootControls : NetworkBehaviour
    {
        [SerializeField]
        public Transform m_Head;

        [SerializeField]
        public Transform m_HeadBase;

        [SerializeField]
        public Transform m_Body;

        [SerializeField]
        public PlayerControls m_PlayerControls;

        [SerializeField]
        public PlayerModifiers m_PlayerModifiers;

        [SerializeField]
        public Booster m_Booster;

        [SerializeField]
        public Animator m_Animator;

        [SerializeField]
        public float m_ShootSpeed = 5f;

        [SerializeField]
        public float m_ControlsSensitivity = .1f;

        [SerializeField]
        public float m_KillCooldown = .2f;

        [SerializeField]
        public PlayerLife m_PlayerLife;

        private NetworkVariable<bool> m_Shoot = new();

        /// <summary>
        /// double.MaxValue means no shot is running, so any real shot time compares as earlier than
        /// it.
        /// </summary>
        private NetworkVariable<double> m_ShootTime = new(double.MaxValue);

        private NetworkVariable<Vector3> m_HeadRotation = new();
        /// <summary>
        /// This is a counter rather than a bool so that overlapping menus stack. For example,
        /// opening the menu (1) and then the console (2), then closing the menu, leaves the player
        /// still blocked at 1.
        /// </summary>
        private NetworkVariable<int> m_Blocked = new(0);
        private Vector3 m_HeadBaseStartPosition;
        private Vector3 m_HeadBaseStartRotation;
        private Vector3 m_HeadBaseStartScale;

        private Vector3 m_HeadStartPosition;
        private Vector3 m_HeadStartRotation;
        private Vector3 m_HeadStartScale;

        private Action m_Cleanup;

        private NetworkTransform m_RootNetworkTransform;

        private CharacterController m_HeadCollider;

        private Vector2 m_CalculatedSensitivity = new(1, .5f);

        /// <summary>
        /// Time.time before which further hits are ignored.
        /// </summary>
        private float m_CanKillAfter;

        private NetworkVariable<Vector2> m_LookAngleDelta = new();

        /// <summary>
        /// Last delta sent, so a zero after a zero does not trigger another RPC.
        /// </summary>
        private Vector2 m_lastLookDelta = new();

        /// <summary>
        /// Null outside a shot, so the first frame of a shot adds no body movement.
        /// </summary>
        private Vector3? m_LastBodyPosition;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            m_RootNetworkTransform = m_HeadBase.GetComponent<NetworkTransform>();

            m_HeadCollider = m_HeadBase.GetComponent<CharacterController>();

            // The Actions returned by these registrations are chained into m_Cleanup, which
            // OnNetworkDespawn invokes once and then clears.
            if (IsLocalPlayer)
            {
                m_Cleanup += MenuManager.instance.OnShow(() => SetBlockedServerRpc(true));
                m_Cleanup += MenuManager.instance.OnHide(() => SetBlockedServerRpc(false));

                m_Cleanup += DevConsole.instance.OnShow(() => SetBlockedServerRpc(true));
                m_Cleanup += DevConsole.instance.OnHide(() => SetBlockedServerRpc(false));

                m_Cleanup += MenuManager.instance.OnUpdate(() => UpdateSensitivityFromSettings());

                UpdateSensitivityFromSettings();
            }

            // Captures the spawn pose that ResetHeadPosition teleports back to.
            ResetStartTransforms();
        }

        public override void OnNetworkDespawn()
        {
            m_Cleanup?.Invoke();
            m_Cleanup = null;

            base.OnNetworkDespawn();
        }

        public void ResetShot()
        {
            // Acts only on the server; a call on a client does nothing.
            if (IsServer)
            {
                m_HeadRotation.Value = Vector3.zero;
                m_LookAngleDelta.Value = Vector2.zero;

                m_Shoot.Value = false;
                m_ShootTime.Value = double.MaxValue;

                m_PlayerControls.SetBlocked(false);
                ResetHeadPosition();

                m_Booster.Reset();
                BoostMeter.instance?.Hide();
            }
        }

        public void Shoot(InputAction.CallbackContext context)
        {
            var value = context.ReadValue<float>() > 0;

            // Settings are reread on each press, so a changed sensitivity applies from the next
            // shot.
            UpdateSensitivityFromSettings();
            ShootServerRpc(value);
        }

        public void Look(InputAction.CallbackContext context)
        {
            var lookAngleDelta =
                context.ReadValue<Vector2>() * m_CalculatedSensitivity;

            // Deltas are added up on the server and used up each frame, so every non-zero delta is
            // sent, the same one again included; only a repeated zero is skipped.
            if (lookAngleDelta != m_lastLookDelta || lookAngleDelta != Vector2.zero)
            {
                SetLookAngleDeltaServerRpc(lookAngleDelta);

                m_lastLookDelta = lookAngleDelta;
            }
        }

        public bool IsBlocked()
        {
            // Null-conditionals mean a missing RoundManager or PlayerLife does not block.
            return m_Blocked.Value > 0 || RoundManager.instance?.m_IsRoundEnd.Value == true || m_PlayerLife?.IsDead == true;
        }

        [ServerRpc]
        private void SetBlockedServerRpc(bool isBlocked)
        {
            if (IsServer == true)
            {
                // Clamping at zero stops an extra hide from driving the counter negative, which
                // would cancel the next show.
                m_Blocked.Value = Math.Max(0, m_Blocked.Value + (isBlocked ? 1 : -1));
            }
        }
        
        private void UpdateSensitivityFromSettings()
        {
            var sensitivity = PlayerPrefs.GetFloat(Settings.Sensitivity, .5f);
            var verticalSensitivity = PlayerPrefs.GetFloat(Settings.VerticalSensitivity, 1);
            
            // With the defaults 0.1 × 0.5 × (1, 1), the result is (0.05, 0.05) per input unit.
            m_CalculatedSensitivity = m_ControlsSensitivity * sensitivity * new Vector2(1, verticalSensitivity);
        }

        [ServerRpc]
        private void ShootServerRpc(bool isShooting)
        {
            if (IsServer == true)
            {
                // Repeats of the current state are ignored, and so is any change while blocked. A
                // release sent while blocked is therefore dropped, and the shot continues.
                if (IsBlocked() == false && m_Shoot.Value != isShooting)
                {
                    ToggleBoosterClientRpc(isShooting);

                    if (isShooting == false)
                    {
                        m_Animator.SetBool("Shooting", false);
                        ResetShot();
                        m_Booster.Deactivate();
                    }
                    else
                    {
                        // Only the head base is teleported, and it keeps its current rotation, so
                        // the shot flies the way the player faces.
                        ResetHeadPosition(true);
                        m_Booster.Activate();

                        // Server time stamp used by OnKillPlayer to decide who shot first.
                        m_ShootTime.Value = NetworkManager.Singleton.ServerTime.Time;

                        m_LookAngleDelta.Value = Vector2.zero;

                        m_Animator.SetBool("Shooting", true);

                        m_PlayerControls.SetBlocked(true);
                        m_PlayerControls.ResetSlide();
                    }

                    m_Shoot.Value = isShooting;
                }
            }
        }

        [ClientRpc]
        private void ToggleBoosterClientRpc(bool canBoost)
        {
            if (IsLocalPlayer)
            {
                if (canBoost)
                {
                    BoostMeter.instance?.Show();
                }
                else
                {
                    BoostMeter.instance?.Hide();
                }
            }
        }

        private void ResetStartTransforms()
        {
            m_HeadBaseStartPosition = m_HeadBase.localPosition;
            m_HeadBaseStartRotation = m_HeadBase.localEulerAngles;
            m_HeadBaseStartScale = m_HeadBase.localScale;

            m_HeadStartPosition = m_Head.localPosition;
            m_HeadStartRotation = m_Head.localEulerAngles;
            m_HeadStartScale = m_Head.localScale;
        }

        [ServerRpc]
        private void SetLookAngleDeltaServerRpc(Vector2 lookAngleDelta)
        {
            if (IsServer == true)
            {
                // Deltas that arrive while blocked are dropped, not queued.
                m_LookAngleDelta.Value += IsBlocked() ? Vector2.zero : lookAngleDelta;
            }
        }

        private void Update()
        {
            if (IsServer)
            {
                UpdateServer();
            }
        }

        private void UpdateServer()
        {
            if (m_Shoot.Value)
            {
                if (IsBlocked() == false)
                {
                    // X yaws the head base around Y. Y pitches the head around X, negated so that
                    // a positive vertical delta tilts the head's forward upward.
                    var leftRight =
                        new Vector3(0, m_LookAngleDelta.Value.x, 0);

                    var upDown =
                        new Vector3(-m_LookAngleDelta.Value.y, 0, 0);

                    m_HeadBase.localEulerAngles +=
                        leftRight;

                    m_Head.localEulerAngles +=
                        upDown;

                    // The speed is the modifier multiplier times the boost stage multiplier (while
                    // boosting), the config multiplier, m_ShootSpeed and deltaTime. For example, 1
                    // × 2 × 1 × 5 gives 10 units per second along the head's forward.
                    var moveSpeed = m_PlayerModifiers.m_MovementMultiplier;

                    if (m_Booster.m_IsBoosting == true)
                    {
                        moveSpeed *= m_Booster.m_ActiveStage.m_BoostSpeedMultiplier;
                    }

                    moveSpeed *= GameConfigManager.instance.m_HeadSpeedMultiplier;
                    
                    var moveBy = moveSpeed * m_Head.forward * Time.deltaTime * m_ShootSpeed;

                    var bodyMove = Vector3.zero;

                    // Adding the body's displacement since the last frame keeps the head
                    // travelling with a moving body.
                    if (m_LastBodyPosition != null)
                    {
                        bodyMove = m_Body.position - m_LastBodyPosition.Value;
                    }

                    m_LastBodyPosition = m_Body.position;

                    m_HeadCollider.Move(moveBy + bodyMove);

                    // The summed delta is used up here, so the next frame turns only by new input.
                    m_LookAngleDelta.Value = Vector2.zero;
                }
            }
            else
            {
                m_LastBodyPosition = null;
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            if (NetworkManager.Singleton.IsServer && NetworkObject.IsSpawned)
            {
                // A contact counts only if this object's own collider was part of it.
                if (m_Shoot.Value &&
                    collision.contacts.Any((contact) => WasHeadHit(contact
                        .thisCollider)))
                {
                    HandleHeadCollision(collision.gameObject);
                }
            }
        }

        private void OnControllerColliderHit(ControllerColliderHit collision)
        {
            if (NetworkManager.Singleton.IsServer)
            {
                // Counts only when the moving controller belongs to this GameObject.
                if (m_Shoot.Value && WasHeadHit(collision.controller))
                {
                    HandleHeadCollision(collision.gameObject);
                }
            }
        }

        private bool WasHeadHit(Collider collider)
        {
            return collider.gameObject.Equals(gameObject);
        }

        private void HandleHeadCollision(GameObject other)
        {
            if (IsBlocked() == false)
            {
                var theirLife = other.GetComponent<PlayerLife>();

                // Falls back to the parent for hits on a child collider.
                if (theirLife == null)
                {
                    theirLife = other.GetComponentInParent<PlayerLife>();
                }

                var ourLife = m_PlayerLife;

                if (theirLife != null && theirLife != ourLife)
                {
                    if (theirLife.IsDead == false)
                    {
                        // With a 0.2 cooldown, a kill at time 3.0 ignores further hits until after
                        // 3.2.
                        if (Time.time > m_CanKillAfter)
                        {
                            m_CanKillAfter = Time.time + m_KillCooldown;

                            OnKillPlayer(theirLife, ourLife, other);
                        }
                    }
                }
            }
        }

        private void OnKillPlayer(PlayerLife killedLife, PlayerLife ourLife, GameObject theirCollider)
        {
            var theirHead = killedLife
                .GetComponentInChildren<ShootControls>();

            // It is a headshot only if the hit object is the victim's own ShootControls object.
            var isHeadshot = theirHead != null && theirHead.gameObject == theirCollider;

            // The victim wins only on a headshot with a strictly earlier shot time. Equal times
            // favour us, and a victim who is not shooting holds MaxValue, so it never counts as
            // earlier.
            var theyShotFirst = isHeadshot && theirHead.m_ShootTime?.Value < m_ShootTime.Value;

            Debug.Log($"{ourLife.m_PlayerData.m_PlayerName.Value} hit {killedLife.m_PlayerData.m_PlayerName.Value} " +
                      $"| headshot: {isHeadshot} " +
                      $"| they shot: {theirHead.m_ShootTime?.Value} | we shot: {m_ShootTime.Value} " +
                      $"| they win: {theyShotFirst}");

            // When they shot first, no one is killed here.
            if (theyShotFirst == false)
            {
                killedLife.Kill(NetworkObject);
            }
        }

        /// <summary>
        /// Without keepCurrentAngle, the head is first teleported to its rest pose. After that
        /// completes, the head base is teleported to its start position and rotation.
        /// </summary>
        private void ResetHeadPosition(bool keepCurrentAngle = false)
        {
            Action teleport = () =>
            {
                StartCoroutine(EnsureTeleport(m_RootNetworkTransform, m_HeadBaseStartPosition,
                    keepCurrentAngle ? m_RootNetworkTransform.transform.localRotation : Quaternion.Euler(m_HeadBaseStartRotation) , m_HeadBaseStartScale, true, null));
            };

            if (keepCurrentAngle)
            {
                teleport();

                return;
            }

            StartCoroutine(EnsureTeleport(m_Head.GetComponent<NetworkTransform>(), m_HeadStartPosition,
                Quaternion.Euler(m_HeadStartRotation), m_HeadStartScale, true, teleport));
        }

        /// <summary>
        /// Teleports on up to five frames until the transform is in position, then calls onComplete
        /// whether or not it got there.
        /// </summary>
        private IEnumerator EnsureTeleport(NetworkTransform networkTransform, Vector3 position, Quaternion rotation,
            Vector3 scale, bool isLocal, Action onComplete)
        {
            var maxTries = 5;

            while (maxTries-- > 0 && !IsInPosition(networkTransform, position, rotation, scale, isLocal))
            {
                networkTransform?.Teleport(position, rotation, scale);

                yield return null;
            }

            onComplete?.Invoke();
        }

        private bool IsInPosition(NetworkTransform networkTransform, Vector3 position, Quaternion rotation, Vector3 scale,
            bool isLocal)
        {
            var transform = networkTransform.transform;
            
            var networkPosition = isLocal ? transform.localPosition : transform.position;
        
            var networkRotation =
                isLocal ? transform.localRotation : transform.rotation;

            var positionDiff = 0.1f;
            var rotationDiff = 1f;
            var scaleDiff = 0.1f;
            
            // Squared distances are compared, so 0.1 allows about 0.316 units. Rotation must be
            // within 1 degree. Scale always uses localScale, whatever the isLocal setting.
            return (position - networkPosition).sqrMagnitude < positionDiff &&
                   Quaternion.Angle(rotation, networkRotation) < rotationDiff &&
                   (scale - transform.localScale).sqrMagnitude < scaleDiff;
        }
    }
}
