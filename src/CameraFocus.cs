/*
 * A single shared focus rig that can take the main camera away from the player. Create keeps one
 * instance. Attach points the rig's own ParentConstraint at a target transform, with optional
 * offsets. On the first attach it also enables the animator, sets the player source on the
 * camera's ParentConstraint to weight 0 and adds the rig's camera mount as a weight-1 source.
 * Detach reverses these steps, clears the rig's sources and resets the priority, and can destroy
 * the rig. While attached, a new target replaces the current one only if its priority is at least
 * as high.
 */
using System.Collections.Generic;
using torvavan.headshot.Player;
using UnityEngine;
using UnityEngine.Animations;

namespace torvavan.headshot
{
    public class CameraFocus : MonoBehaviour
    {
        public Transform m_CameraMount;
        public Animator m_Animator;
        public ParentConstraint m_ParentConstraint;

        /// <summary>
        /// Reused by Create. OnDestroy clears it, so a later Create instantiates the prefab again.
        /// </summary>
        private static CameraFocus s_Instance;
        private ParentConstraint m_CameraParentConstraint;
        private bool m_Attached;
        /// <summary>
        /// Priority of the current target; it is -1 whenever the rig is detached.
        /// </summary>
        private int m_Priority = -1;

        public AnimationCurve m_TransitionCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public static CameraFocus Create(CameraFocus prefab)
        {
            if (s_Instance == null)
            {
                s_Instance = Instantiate(prefab);
            }

            return s_Instance;
        }

        private void OnDestroy()
        {
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        public void Attach(Transform parent, Vector3? translationOffset = null, Vector3? rotationOffset = null,
            int priority = default)
        {
            // Equal priority wins, so with a current priority of 2, a call with 1 returns while a
            // call with 2 or 3 retargets. When detached, any priority is accepted.
            if (m_Attached && priority < m_Priority) return;
            m_Priority = priority;

            m_ParentConstraint.SetSources(new List<ConstraintSource>
            {
                new()
                {
                    sourceTransform = parent,
                    weight = 1,
                }
            });

            if (translationOffset != null)
            {
                m_ParentConstraint.SetTranslationOffset(0, (Vector3)translationOffset);
            }

            if (rotationOffset != null)
            {
                m_ParentConstraint.SetRotationOffset(0, (Vector3)rotationOffset);
            }

            // Camera setup runs only on the first attach, so retargeting never adds the mount as a
            // source a second time.
            if (!m_Attached)
            {
                m_Animator.enabled = true;
                m_CameraParentConstraint = Camera.main.GetComponent<ParentConstraint>();
                SetPlayerConstraintWeight(m_CameraParentConstraint, 0);
                m_CameraParentConstraint.AddSource(new ConstraintSource
                {
                    sourceTransform = m_CameraMount,
                    weight = 1,
                });

                m_Attached = true;
            }
        }

        public void Detach(bool selfDestruct = default)
        {
            if (!m_Attached) return;

            m_Animator.enabled = false;
            if (m_CameraParentConstraint != null)
            {
                SetPlayerConstraintWeight(m_CameraParentConstraint, 1);
                var sources = new List<ConstraintSource>();
                m_CameraParentConstraint.GetSources(sources);
                // Finds the mount's slot by matching its transform, because the slot's index
                // depends on the sources the camera already had.
                var index = sources.FindIndex(source => source.sourceTransform == m_CameraMount);
                m_CameraParentConstraint.RemoveSource(index);
                m_CameraParentConstraint = null;
            }

            m_ParentConstraint.SetSources(new List<ConstraintSource>());
            m_Attached = false;
            m_Priority = -1;

            if (selfDestruct)
            {
                Destroy(gameObject);
            }
        }

        private void SetPlayerConstraintWeight(ParentConstraint constraint, float weight)
        {
            var sources = new List<ConstraintSource>();
            constraint.GetSources(sources);
            // Expects the constraint to have a source on or under an object carrying PlayerLife.
            var index = sources.FindIndex(source => IsPlayer(source.sourceTransform));
            var source = sources[index];
            source.weight = weight;
            constraint.SetSource(index, source);
        }

        private bool IsPlayer(Transform transform)
        {
            return transform.GetComponent<PlayerLife>() != null
                   || transform.GetComponentInParent<PlayerLife>() != null;
        }
    }
}
