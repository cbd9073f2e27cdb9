/*
 * Moves this transform along its local z axis in fixed steps from scroll input, unless the
 * shooting controls report that input is blocked.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace torvavan.headshot.Player
{
    public class CameraZoom : MonoBehaviour
    {
        public ShootControls m_ShootControls;
        public float m_MinZoomDistance = 2f;
        public float m_MaxZoomDistance = 20f;
        public float m_ZoomStep = 0.2f;

        public void ZoomIn(InputAction.CallbackContext context)
        {
            // A scroll value below 0 zooms in; a zero reading (the scroll's release) does nothing.
            if (context.ReadValue<float>() < 0) Zoom(-1);
        }

        public void ZoomOut(InputAction.CallbackContext context)
        {
            // Positive readings zoom out; zero readings are ignored.
            if (context.ReadValue<float>() > 0) Zoom(1);
        }

        private void Zoom(int step)
        {
            if (m_ShootControls.IsBlocked()) return;
            // For example, from z=-5 with a step of 0.2, zooming out gives -5.2 and zooming in
            // gives -4.8. The result is always clamped to the range [-20, -2].
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,
                Mathf.Clamp(transform.localPosition.z - (m_ZoomStep * step), -m_MaxZoomDistance,
                    -m_MinZoomDistance));
        }
    }
}
