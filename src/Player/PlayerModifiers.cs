/*
 * Keeps a server-side list of movement modifiers whose factors multiply into one movement
 * multiplier. Each server frame, modifiers that report themselves destroyed get OnDestroy and are
 * removed, and the rest get Update. TemporaryModifier expires by comparing server time with its
 * end time.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

namespace torvavan.headshot.Player
{
    public class PlayerModifiers : NetworkBehaviour
    {
        /// <summary>
        /// A base modifier lasts until Destroy is called; subclasses may override IsDestroyed to
        /// end it another way.
        /// </summary>
        public class Modifier
        {
            public float m_MovementModifier;

            protected bool m_IsDestroyed;

            public virtual bool IsDestroyed()
            {
                // Cancel modifier if returns true
                return m_IsDestroyed;
            }

            public virtual void Update()
            { }

            public virtual void OnDestroy()
            { }

            public void Destroy()
            {
                m_IsDestroyed = true;
            }
        }

        public class TemporaryModifier: Modifier
        {
            float m_endsAt;
            NetworkManager m_NetworkManager;

            /// <summary>
            /// For example, with server time at 12.0 and a duration of 3, it ends once the time
            /// passes 15.0.
            /// </summary>
            public TemporaryModifier(NetworkManager networkManager, float duration)
            {
                m_endsAt = networkManager.ServerTime.TimeAsFloat + duration;
                m_NetworkManager = networkManager;
            }

            public override bool IsDestroyed()
            {
                return m_NetworkManager.ServerTime.TimeAsFloat > m_endsAt;
            }
        }

        List<Modifier> m_Modifiers = new List<Modifier>();

        public float m_MovementMultiplier
        {
            // The product starts at 1, so an empty list gives 1, and factors of 0.5 and 1.2 give
            // 0.6.
            get => m_Modifiers.Aggregate(1f, (float a, Modifier b) => a * b.m_MovementModifier);
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            if (!IsServer)
            {
                // Disabling the component stops Update on clients, so modifiers expire only on the
                // server.
                enabled = false;
            }
        }

        public void AddModifier(Modifier modifier)
        {
            m_Modifiers.Add(modifier);
        }

        public IEnumerable<T> GetModifiers<T>() where T : Modifier
        {
            // The as cast drops modifiers of other types, leaving only T and its subclasses.
            return m_Modifiers.Select(m => m as T).Where(m => m != null);
        }

        void Update()
        {
            for (int i = 0; i < m_Modifiers.Count; i++)
            {
                Modifier modifier = m_Modifiers[i];

                if (modifier != null && modifier.IsDestroyed())
                {
                    modifier?.OnDestroy();
                    m_Modifiers.RemoveAt(i);
                    // Steps back so the entry that shifted into slot i is not skipped.
                    i -= 1;
                    continue;
                }

                modifier?.Update();
            }
        }
    }
}
