/*
 * Turns the local player's Input System callbacks into server RPCs, and lets only the server
 * simulate movement from the resulting NetworkVariables. The owning client sends input changes
 * (direction, sprint, crouch) and scaled look deltas. The server stores them, then each Update
 * applies gravity, rotates head and body by the accumulated look delta, and moves the
 * CharacterController by walk or slide velocity. A block counter freezes look, movement, jumping
 * and crouching but not gravity. Menu and console visibility on the local player raise and lower
 * that counter, and round end and death also block. Subscriptions made at spawn are released
 * together at despawn.
 */
using torvavan.headshot.Game;
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;


namespace torvavan.headshot.Player
{
    public class PlayerControls : NetworkBehaviour
    {
        public Transform m_CameraMount;
        public IsOnGround m_IsOnGround;
        public Transform m_Body;
        public Animator m_Animator;
        public Transform m_Head;

        public float m_Speed = 5f;
        public float m_SprintMultiplier = 1.5f;
        private Vector2 m_LastMovementDirection = Vector2.zero;
        private NetworkVariable<Vector2> m_MovementDirection = new();
        private NetworkVariable<Vector2> m_LookAngleDelta = new();
        private NetworkVariable<bool> m_Sprint = new();

        public float m_ControlsSensitivity = 0.1f;
        private Vector2 m_lastLookDelta;
        private Vector2 m_CalculatedSensitivity = new(1f, 0.5f);
        private bool m_LastSprint = false;

        /// <summary>
        /// Held as a count rather than a flag so overlapping blockers stack: menu shown (1),
        /// console shown (2), menu hidden (1) still blocks until the console hides too.
        /// </summary>
        private NetworkVariable<int> m_Blocked = new(writePerm: NetworkVariableWritePermission.Server);

        public PlayerModifiers m_PlayerModifiers;
        public PlayerLife m_PlayerLife;

        /// <summary>
        /// Chains the action returned by each subscription in OnNetworkSpawn so all of them run
        /// together in OnNetworkDespawn.
        /// </summary>
        private System.Action m_Cleanup;
        private CharacterController m_BodyCollider;
        public override void OnNetworkSpawn()
        {
            // Fetched on every peer, but only the server's UpdateServer and IsOnGround use it.
            m_BodyCollider = m_Body.GetComponent<CharacterController>();
            // Only the owning client's UI state blocks its own player, so other copies subscribe
            // to nothing.
            if (IsLocalPlayer)
            {
                m_Cleanup += MenuManager.instance.OnShow(() => SetBlockedServerRpc(true));
                m_Cleanup += MenuManager.instance.OnHide(() => SetBlockedServerRpc(false));
                m_Cleanup += DevConsole.instance.OnShow(() => SetBlockedServerRpc(true));
                m_Cleanup += DevConsole.instance.OnHide(() => SetBlockedServerRpc(false));
                m_Cleanup += MenuManager.instance.OnUpdate(UpdateSensitivityFromSettings);
                // Applies the stored settings at spawn instead of leaving the default (1, 0.5) in
                // place until a menu update arrives.
                UpdateSensitivityFromSettings();
            }
        }

        public override void OnNetworkDespawn()
        {
            // Null-conditional because non-local copies never subscribe; clearing it keeps a
            // second despawn from running the actions twice.
            m_Cleanup?.Invoke();
            m_Cleanup = null;
            base.OnNetworkDespawn();
        }

        /// <summary>
        /// A Netcode ServerRpc by default accepts calls only from the owning client, which here is
        /// the local player blocking or unblocking itself.
        /// </summary>
        [ServerRpc]
        public void SetBlockedServerRpc(bool isBlocked)
        {
            SetBlocked(isBlocked);
        }
        public void SetBlocked(bool isBlocked)
        {
            // Outside the server the call does nothing, so clients must go through
            // SetBlockedServerRpc.
            if (IsServer)
            {
                // Clamped at zero so an unmatched unblock can't leave a negative count that would
                // swallow the next block.
                m_Blocked.Value = Math.Max(0, m_Blocked.Value + (isBlocked ? 1 : -1));
            }
        }

        public void Move(InputAction.CallbackContext context)
        {
            var direction = context.ReadValue<Vector2>();
            // The server keeps the last direction until told otherwise, so an unchanged value
            // needs no RPC.
            if( direction != m_LastMovementDirection)
            {
                SetMovementDirectionServerRpc(direction);
                m_LastMovementDirection = direction;
            }
        }

        public void Look(InputAction.CallbackContext context)
        {
            // Scaled on the client before sending, so the server never sees raw device deltas;
            // horizontal and vertical are scaled separately. The server uses each delta up once, so
            // the same delta again is sent too; only a repeated zero is skipped.
            var cameraDelta = context.ReadValue<Vector2>() * m_CalculatedSensitivity;
            if (cameraDelta != m_lastLookDelta || cameraDelta != Vector2.zero)
            {
                SetLookAngleDeltaServerRpc(cameraDelta);
                m_lastLookDelta = cameraDelta;
            }
        }

        public void Jump(InputAction.CallbackContext context)
        {
            JumpServerRpc();
        }

        public void Sprint(InputAction.CallbackContext context)
        {
            var sprinting = context.ReadValue<float>() > 0;
            // Only transitions are sent; any reading above zero, including a partial press, counts
            // as sprinting.
            if (sprinting != m_LastSprint)
            {
                SetSprintingServerRpc(sprinting);
                m_LastSprint = sprinting;
            }
        }

        public void Crouch(InputAction.CallbackContext context)
        {
            var crouching = context.ReadValue<float>() > 0;
            // Sent on every callback without filtering, because the server's reaction depends on
            // ground and slide state at the moment it arrives.
            SetCrouchingServerRpc(crouching);
        }

        /// <summary>
        /// Does nothing unless running on the server.
        /// </summary>
        public void ResetSlide()
        {
            if (IsServer)
            {
                EndSlide();
            }
        }

        private void Update()
        {
            // Only the server simulates; on clients Update does nothing.
            if (IsServer)
            {
                UpdateServer();
            }
        }

        public bool IsBlocked()
        {
            // A missing RoundManager or PlayerLife counts as not blocking, through the
            // null-conditional fallbacks.
            return m_Blocked.Value > 0 || (RoundManager.instance?.m_IsRoundEnd.Value ?? false) || (m_PlayerLife?.IsDead ?? false);
        }

        public bool IsSliding => m_Sliding.Value;

        private bool IsOnGround()
        {
            // Either the separate floor sensor or the controller's own grounded flag from its last
            // Move is enough.
            return m_IsOnGround.m_IsOnFloor || m_BodyCollider.isGrounded;
        }
        private float m_VerticalSpeed;

        private void UpdateServer()
        {
            m_Animator.enabled = !IsBlocked();

            // Runs before the block check, so a blocked or dead player still falls.
            HandleGravity();

            if (!IsBlocked())
            {
                // Vertical look is negated and pitches the head around its local X axis, while
                // horizontal look yaws the whole body, so walking follows yaw only.
                var rotationDelta = -m_LookAngleDelta.Value.y * Vector3.right;

                m_Head.Rotate(rotationDelta);
                m_Body.Rotate(new Vector3(0, m_LookAngleDelta.Value.x, 0));

                // Example: modifier 1, config multiplier 1, m_Speed 5 and sprinting at 1.5 give
                // 7.5 units per second; a slide multiplies that by m_SlideSpeed 1.2 to 9.
                float finalSpeed = m_PlayerModifiers.m_MovementMultiplier * GameConfigManager.instance.m_PlayerSpeedMultiplier * m_Speed * (m_Sprint.Value ? m_SprintMultiplier : 1);
                Vector3 locomotion;
                if (m_Sliding.Value)
                {
                    // A slide follows the body rotation captured when it started, ignoring current
                    // movement input and later turning.
                    locomotion = m_SlideDirection.Value * Vector3.forward * finalSpeed * m_SlideSpeed;
                }
                else
                {
                    // Input x strafes and y goes forward in body space; the direction is already
                    // clamped to length 1, so the speed is at most finalSpeed.
                    locomotion = m_Body.rotation * new Vector3(m_MovementDirection.Value.x * finalSpeed, 0, m_MovementDirection.Value.y * finalSpeed);
                }
                    
                if (locomotion.sqrMagnitude != 0)
                {
                    m_BodyCollider.Move(Time.deltaTime * locomotion);
                }
                // While blocked the look delta is neither applied nor cleared, and
                // SetLookAngleDeltaServerRpc adds nothing meanwhile.
                m_LookAngleDelta.Value = Vector2.zero;
            }
        }

        private void HandleGravity()
        {
            // Captured before the speed update, so the move uses last frame's vertical speed; on
            // the landing frame the body still moves down by the old speed.
            var velocity = new Vector3(0f, m_VerticalSpeed, 0f);
            // Only downward speed is zeroed on the ground, so a fresh jump's positive speed
            // survives. A resting player alternates: speed 0 gets gravity added (e.g. -9.81 × 0.02
            // s = -0.196), then the next frame moves down by that and resets it to 0.
            if (IsOnGround() && m_VerticalSpeed < 0)
            {
                m_VerticalSpeed = 0f;
            }
            else
                m_VerticalSpeed += Physics.gravity.y * Time.deltaTime * GameConfigManager.instance.m_GravityMultiplier;

            if (velocity.sqrMagnitude != 0)
            {
                m_BodyCollider.Move(Time.deltaTime * velocity);
            }
        }

        private void UpdateSensitivityFromSettings()
        {
            // Defaults when nothing is saved: 0.5 overall and 1 vertical, so with
            // m_ControlsSensitivity 0.1 the result is (0.05, 0.05).
            var sensitivity = PlayerPrefs.GetFloat(Settings.Sensitivity, 0.5f);
            var verticalSensitivity = PlayerPrefs.GetFloat(Settings.VerticalSensitivity, 1f);
            m_CalculatedSensitivity = m_ControlsSensitivity * sensitivity * new Vector2(1f, verticalSensitivity);
        }

        [ServerRpc]
        private void SetMovementDirectionServerRpc(Vector2 direction)
        {
            // A NaN component is treated as no input rather than carried into the position.
            if (float.IsNaN(direction.x) || float.IsNaN(direction.y))
            {
                direction = Vector2.zero;
            }
            // Clamping stops a diagonal keyboard input of (1, 1), length about 1.41, from moving
            // faster than one axis; it becomes about (0.707, 0.707).
            m_MovementDirection.Value = Vector2.ClampMagnitude(direction, 1f);
        }

        [ServerRpc]
        private void SetLookAngleDeltaServerRpc(Vector2 lookAngleDelta)
        {
            if (!IsBlocked())
            {
                // Summed rather than replaced so several RPCs arriving between server frames all
                // count; look input is dropped while blocked.
                m_LookAngleDelta.Value += lookAngleDelta;
            }
        }

        /// <summary>
        /// Used as the initial upward speed in units per second, scaled by the config jump
        /// multiplier.
        /// </summary>
        public float m_JumpHeight = 1f;
        [ServerRpc]
        private void JumpServerRpc()
        {
            if (!IsBlocked() && IsOnGround())
            {
                // Takes effect through HandleGravity on the following frames, where gravity
                // reduces it each frame.
                m_VerticalSpeed = m_JumpHeight * GameConfigManager.instance.m_JumpMultiplier;
            }
        }
        [ServerRpc]
        private void SetSprintingServerRpc(bool isSprinting)
        {
            // Not checked against IsBlocked; the flag is stored but has no effect until movement
            // resumes.
            m_Sprint.Value = isSprinting;
        }

        private NetworkVariable<bool> m_Crouching = new(writePerm: NetworkVariableWritePermission.Server);
        private NetworkVariable<bool> m_Sliding = new(writePerm: NetworkVariableWritePermission.Server);
        private NetworkVariable<Quaternion> m_SlideDirection = new(writePerm: NetworkVariableWritePermission.Server);
        [ServerRpc]
        private void SetCrouchingServerRpc(bool isCrouching)
        {
            // Order matters: releasing crouch while sliding ends the slide wherever the player is.
            // Otherwise, on the ground the key just sets crouching, and in the air a press starts
            // a slide and a release ends one. So a slide only starts while airborne.
            if (IsBlocked())
            {
                return;
            }    
            else if (m_Sliding.Value && !isCrouching)
            {
                EndSlide();
            }
            else if (IsOnGround())
            {
                m_Crouching.Value = isCrouching;
                m_Animator.SetBool("Crouched", isCrouching);
            }
            else if (isCrouching)
            {
                StartSlide();
            }
            else
            {
                // No-op when not sliding, since EndSlide checks first.
                EndSlide();
            }
        }

        public float m_SlideSpeed = 1.2f;
        private void StartSlide()
        {
            // Guarded so a repeated start keeps the original slide direction.
            if (!m_Sliding.Value)
            {
                // Crouch is cleared first so the animator leaves the crouched state for the slide.
                m_Animator.SetBool("Crouched", false);
                m_Crouching.Value = false;
                m_Animator.SetBool("Sliding", true);
                m_Sliding.Value = true;
                m_SlideDirection.Value = m_Body.rotation;
            }
        }

        private void EndSlide()
        {
            if (m_Sliding.Value)
            {
                m_Animator.SetBool("Sliding", false);
                m_Sliding.Value = false;
                // Reset to identity so no stale heading remains once sliding is off.
                m_SlideDirection.Value = Quaternion.identity;
            }
        }
    }
}
