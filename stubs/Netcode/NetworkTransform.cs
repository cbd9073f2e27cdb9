// Stand-in for Unity's netcode NetworkTransform: the server's pose is sent to the clients (see
// NetworkManager); Teleport puts the object there at once.
using UnityEngine;

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
        public bool InLocalSpace;

        public void Teleport(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
        {
            if (InLocalSpace)
            {
                transform.localPosition = newPosition;
                transform.localRotation = newRotation;
            }
            else
            {
                transform.position = newPosition;
                transform.rotation = newRotation;
            }
            transform.localScale = newScale;
        }
    }
}
