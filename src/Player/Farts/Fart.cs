/*
 * On the server, Init records the owner's network id and picks a random noise index, which a
 * client RPC then plays on every client. While another player's Sniffer stays inside the trigger,
 * the server gives that player's PlayerModifiers a FartedOnModifier, or rewinds the one it already
 * has. The modifier walks both curves over time, feeding the movement multiplier and the sniffer's
 * intensity. It marks itself destroyed once its time reaches the last key of the speed curve, and
 * on destroy it sets the intensity back to zero.
 */
using System;
using System.Linq;
using torvavan.headshot.Game;
using Unity.Netcode;
using UnityEngine;

namespace torvavan.headshot.Player.Farts
{
    public class Fart : NetworkBehaviour
    {
        [Serializable]
        public class FartNoise
        {
            public AudioClip m_Clip;
            public float m_Volume = 1;
        }

        [SerializeField]
        public FartNoise[] m_FartNoises;

        [SerializeField]
        public float m_Volume = 1f;

        [SerializeField]
        public AudioSource m_AudioSource;

        [SerializeField]
        public AnimationCurve m_FartedOnSpeedCurve = AnimationCurve.Linear(0, 1, 1, 1);

        [SerializeField]
        public AnimationCurve m_FartJuiceIndicatorCurve = AnimationCurve.Linear(0, 1, 1, 1);

        private ulong m_OwnerId;

        /// <summary>
        /// The int overload of Random.Range excludes the upper bound, so the index falls between 0
        /// and Length - 1.
        /// </summary>
        public void Init(ulong ownerId)
        {
            m_OwnerId = ownerId;

            if (IsServer)
            {
                PlayFartClientRpc(UnityEngine.Random.Range(0, m_FartNoises.Length));
            }
        }

        public class FartedOnModifier : PlayerModifiers.Modifier
        {
            private float m_Time;
            private Sniffer m_Sniffer;

            private AnimationCurve m_MovementSpeedCurve = AnimationCurve.Linear(0, 1, 1, 1);

            private AnimationCurve m_FartJuiceIndicatorCurve = AnimationCurve.Linear(0, 1, 1, 1);


            public FartedOnModifier(Sniffer sniffer, AnimationCurve movementSpeedCurve, AnimationCurve fartJuiceCurve)
            {
                m_Sniffer = sniffer;
                m_MovementSpeedCurve = movementSpeedCurve;
                m_FartJuiceIndicatorCurve = fartJuiceCurve;

                // Evaluating at time zero gives the multiplier the curve's start value before the
                // first Update runs.
                m_MovementModifier = m_MovementSpeedCurve.Evaluate(m_Time);
            }

            public override void Update()
            {
                m_Time += Time.deltaTime;

                m_MovementModifier = m_MovementSpeedCurve.Evaluate(m_Time);

                m_Sniffer.SetIntensity(m_FartJuiceIndicatorCurve.Evaluate(m_Time));

                // Only the speed curve decides the lifetime. With the default Linear(0, 1, 1, 1),
                // the last key is at time 1, so the effect lasts about one second.
                if (m_Time >= m_MovementSpeedCurve.keys[m_MovementSpeedCurve.length - 1].time)
                {
                    m_IsDestroyed = true;
                }
            }

            /// <summary>
            /// Rewinding restarts both curves, so the effect lasts for as long as the player stays
            /// in the cloud, plus one full curve length.
            /// </summary>
            public void Reset()
            {
                m_Time = 0;
            }

            public override void OnDestroy()
            {
                m_Sniffer.SetIntensity(0);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            // Only the server's copy knows its owner (Init runs there) and may add modifiers.
            if (IsServer == false) return;

            var sniffer = other.GetComponent<Sniffer>();

            // A player is never affected by their own fart, because a sniffer whose
            // NetworkObjectId equals the stored owner id is skipped.
            if (sniffer != null && sniffer.NetworkObjectId != m_OwnerId)
            {
                var modifiers = sniffer.NetworkObject.GetComponent<PlayerModifiers>();

                // The reset-or-add branch below keeps at most one FartedOnModifier per player,
                // which SingleOrDefault relies on.
                var fartModifier = modifiers.GetModifiers<FartedOnModifier>().SingleOrDefault();

                if (fartModifier != null)
                {
                    fartModifier.Reset();
                }
                else
                {
                    modifiers.AddModifier(new FartedOnModifier(sniffer, m_FartedOnSpeedCurve,
                        m_FartJuiceIndicatorCurve));
                }
            }
        }

        [ClientRpc]
        private void PlayFartClientRpc(int fartIndex)
        {
            var fartNoise = m_FartNoises[fartIndex];

            // Without a VolumeManager, the global volume is taken as 0.5. The result is then
            // multiplied by the clip's own volume.
            var volume = m_Volume * (VolumeManager.instance?.GetVolume() ?? .5f);

            m_AudioSource.clip = fartNoise.m_Clip;
            m_AudioSource.volume = volume * fartNoise.m_Volume;

            m_AudioSource.Play();
        }
    }
}
