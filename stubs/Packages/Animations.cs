// Stand-in for Unity's animation constraints: a ParentConstraint moves its object to its weighted
// sources after Update.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform;
        public float weight;
    }

    public class ParentConstraint : Behaviour
    {
        List<ConstraintSource> m_Sources = new();
        List<Vector3> m_TranslationOffsets = new();
        List<Vector3> m_RotationOffsets = new();

        public int sourceCount => m_Sources.Count;

        public void SetSources(List<ConstraintSource> sources)
        {
            m_Sources = sources.ToList();
            m_TranslationOffsets = sources.Select(_ => Vector3.zero).ToList();
            m_RotationOffsets = sources.Select(_ => Vector3.zero).ToList();
        }

        public void GetSources(List<ConstraintSource> sources)
        {
            sources.Clear();
            sources.AddRange(m_Sources);
        }

        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            m_TranslationOffsets.Add(Vector3.zero);
            m_RotationOffsets.Add(Vector3.zero);
            return m_Sources.Count - 1;
        }

        public void RemoveSource(int index)
        {
            m_Sources.RemoveAt(index);
            m_TranslationOffsets.RemoveAt(index);
            m_RotationOffsets.RemoveAt(index);
        }

        public ConstraintSource GetSource(int index) => m_Sources[index];
        public void SetSource(int index, ConstraintSource source) => m_Sources[index] = source;
        public void SetTranslationOffset(int index, Vector3 offset) => m_TranslationOffsets[index] = offset;
        public void SetRotationOffset(int index, Vector3 offset) => m_RotationOffsets[index] = offset;

        /// <summary>Position is the weighted mean of the sources; rotation follows the heaviest one.</summary>
        void Evaluate()
        {
            var total = 0f;
            var position = Vector3.zero;
            var heaviest = -1;
            for (var i = 0; i < m_Sources.Count; i++)
            {
                var source = m_Sources[i];
                if (source.sourceTransform == null || source.weight <= 0) continue;
                var t = source.sourceTransform;
                position += source.weight * (t.position + t.rotation * m_TranslationOffsets[i]);
                total += source.weight;
                if (heaviest < 0 || source.weight > m_Sources[heaviest].weight) heaviest = i;
            }
            if (total <= 0) return;
            transform.position = position / total;
            // Unity's ParentConstraint blends the rotations of all weighted sources. This stub
            // copies only the heaviest source's rotation, taking the first one listed when weights
            // tie, times its rotation offset.
            transform.rotation = m_Sources[heaviest].sourceTransform.rotation * Quaternion.Euler(m_RotationOffsets[heaviest]);
        }

        // Later-made rigs go first, so a camera following a rig's mount sees the rig's pose of this frame.
        internal static void EvaluateAll()
        {
            foreach (var constraint in Engine.Live<ParentConstraint>().Where(c => c.isActiveAndEnabled).Reverse().ToList())
                constraint.Evaluate();
        }
    }
}
