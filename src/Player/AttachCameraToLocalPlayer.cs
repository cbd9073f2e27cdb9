/*
 * Binds the main camera to this player's camera mount, for the local player only. On spawn it
 * saves the camera's pose and then replaces the camera's ParentConstraint sources with the mount.
 * On despawn it clears those sources and puts the camera back at the saved position and rotation.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations;

namespace torvavan.headshot.Player
{
    public class AttachCameraToLocalPlayer : NetworkBehaviour
    {
        public Transform m_CameraMount;

        private Vector3 m_CameraPosition = Vector3.zero;
        private Quaternion m_CameraRotation = Quaternion.identity;
        
        private void Start()
        {
            
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (IsLocalPlayer)
            {
                var camera = Camera.main;
                m_CameraPosition = camera.transform.position;
                m_CameraRotation = camera.transform.rotation;
                
                var parentConstraint = camera.GetComponent<ParentConstraint>();
                // The pose is saved before this return, so a camera without a constraint is still
                // restored on despawn.
                if (parentConstraint == null) return;
                
                parentConstraint.SetSources(new System.Collections.Generic.List<ConstraintSource>()
                    { new ConstraintSource { sourceTransform = m_CameraMount, weight = 1 } });
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            if (IsLocalPlayer)
            {
                var camera = Camera.main;
                var parentConstraint = camera.GetComponent<ParentConstraint>();
                parentConstraint?.SetSources(new System.Collections.Generic.List<ConstraintSource>());
                camera.transform.position = m_CameraPosition;
                camera.transform.rotation = m_CameraRotation;
            }
        }
    }
}
