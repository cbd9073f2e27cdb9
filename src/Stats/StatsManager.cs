/*
 * Shows or hides the stats display based on the ShowStats setting, where a value of 1 or a missing
 * key means shown. It checks once at Start and again on each MenuManager update callback, and it
 * invokes the action returned by OnUpdate when destroyed.
 */
using torvavan.headshot.Game;
using UnityEngine;

namespace torvavan.headshot.Stats
{
    public class StatsManager : MonoBehaviour
    {
        public static StatsManager instance { get; private set; }
        public MenuManager m_MenuManager;
        public GameObject m_StatsDisplay;
        private System.Action m_Cleanup;

        private void Start()
        {
            instance = this;
            m_Cleanup += m_MenuManager.OnUpdate(UpdateShowStats);
            UpdateShowStats();
        }

        private void OnDestroy()
        {
            m_Cleanup?.Invoke();
            m_Cleanup = null;
        }

        private void UpdateShowStats()
        {
            var showStats = PlayerPrefs.GetInt(Settings.ShowStats, 1) == 1;
            m_StatsDisplay.SetActive(showStats);
        }
    }
}
