/*
 * Gives each player a colour that clients then display. The server takes a random colour from the
 * shared pool into PlayerData's network variable and returns it to the pool on despawn. Clients
 * apply a more saturated version to every listed renderer, and Update reapplies it whenever the
 * networked value differs from the last one applied.
 */
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player
{
    public class PlayerColour : NetworkBehaviour
    {
        public PlayerData m_PlayerData;
        public Renderer[] m_Renderers = new Renderer[0];

        /// <summary>
        /// Null until the first apply, so the first comparison always counts as a change.
        /// </summary>
        private Color? m_LastColour;
        
        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            if (IsServer)
            {
                PlayerColourService.instance.m_Colours.Add(m_PlayerData.m_Colour.Value);
            }
        }

        private void Start()
        {
            if (IsServer)
            {
                SetPlayerColour();
            }
            else
            {
                UpdateClientColour();
            }
        }

        private void Update()
        {
            if (IsClient && m_PlayerData.m_Colour.Value != m_LastColour)
            {
                UpdateClientColour();
            }
        }

        private void UpdateClientColour()
        {
            var colour = m_PlayerData.m_Colour.Value;
            Color.RGBToHSV(colour, out var h, out var s, out var v);
            // Adds 0.2 to the saturation, so a saturation of 0.5 becomes 0.7.
            var inner = Color.HSVToRGB(h, s + .2f, v);

            foreach (var renderer in m_Renderers)
            {
                SetMaterialColour(inner, renderer);
            }

            m_LastColour = colour;
        }

        private static void SetMaterialColour(Color colour, Renderer renderer)
        {
            // Reading Renderer.material gives this renderer its own material instance, so other
            // objects that share the material keep their colour.
            renderer.material.color = colour;
        }

        public void SetPlayerColour()
        {
            if (IsServer)
            {
                var availableColours = PlayerColourService.instance.m_Colours;
                // The upper bound of the integer Random.Range is exclusive, and the pool must not
                // be empty.
                var index = Random.Range(0, availableColours.Count);
                m_PlayerData.m_Colour.Value = availableColours[index];
                availableColours.RemoveAt(index);
            }
        }
    }
}
