/*
 * A moving average in which incoming samples wait in a temporary queue. They move into the
 * averaged window only once updateFrequency of them have built up, and the oldest samples are then
 * dropped to keep the window below windowSize.
 */
using System.Collections.Generic;
using System.Linq;

namespace torvavan.headshot.Stats
{
    public class SmoothedValue
    {
        private uint m_WindowSize;
        private uint m_UpdateFrequency;
        private Queue<float> m_Values = new Queue<float>();
        private Queue<float> m_Temp = new Queue<float>();
        
        public SmoothedValue(uint windowSize = 100, uint updateFrequency = 5)
        {
            m_WindowSize = windowSize;
            m_UpdateFrequency = updateFrequency;
        }

        /// <summary>
        /// Reads 0 until the first batch has been moved in.
        /// </summary>
        public float m_Value => m_Values.Count > 0 ? m_Values.Average() : 0;
        
        public void Add(float value)
        {
            m_Temp.Enqueue(value);

            if (m_Temp.Count >= m_UpdateFrequency)
            {
                foreach (var t in m_Temp)
                {
                    m_Values.Enqueue(t);
                }
                m_Temp.Clear();
            }

            // The count stays below windowSize, so a window of 100 holds at most 99 samples. A
            // windowSize of 0 never trims the window.
            while (m_WindowSize > 0 && m_Values.Count >= m_WindowSize)
            {
                m_Values.Dequeue();
            }
        }
    }
}
