/*
 * Drives the on-screen boost meter. The instance registers itself on Awake. Show and Hide switch
 * the label and slider together and record the result in m_IsShowing. Booster pushes the local
 * player's charge through SetBoostLevel only while the meter is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace torvavan.headshot.Player.Boosting
{
    public class BoostMeter : MonoBehaviour
    {
        public static BoostMeter instance;
        public TextMeshProUGUI m_Label;
        public Slider m_Meter;

        public bool m_IsShowing { get; private set; }

        private void Awake()
        {
            instance = this;
        }

        public void Show()
        {
            m_Label.gameObject.SetActive(true);
            m_Meter.gameObject.SetActive(true);
            m_IsShowing = true;
        }

        public void SetBoostLevel(float value) => m_Meter.value = value;

        public void Hide()
        {
            m_Label.gameObject.SetActive(false);
            m_Meter.gameObject.SetActive(false);
            m_IsShowing = false;
        }
    }
}
