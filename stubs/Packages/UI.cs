// Stand-in for Unity's UnityEvent, uGUI and TextMeshPro: controls hold their values and call their
// events when a value changes, as the real ones do.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<Action> m_Listeners = new();
        public void AddListener(Action call) => m_Listeners.Add(call);
        public void RemoveListener(Action call) => m_Listeners.Remove(call);
        public void Invoke() { foreach (var call in m_Listeners.ToArray()) Call(() => call()); }

        // A listener's exception is written out and the others still run, as in Unity.
        internal static void Call(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<Action<T0>> m_Listeners = new();
        public void AddListener(Action<T0> call) => m_Listeners.Add(call);
        public void RemoveListener(Action<T0> call) => m_Listeners.Remove(call);
        public void Invoke(T0 arg) { foreach (var call in m_Listeners.ToArray()) UnityEvent.Call(() => call(arg)); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    public class Button : Behaviour
    {
        public UnityEvent onClick { get; } = new();
    }

    public class Toggle : Behaviour
    {
        bool m_IsOn = true;
        public UnityEvent<bool> onValueChanged { get; } = new();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Behaviour
    {
        public float minValue, maxValue = 1;
        float m_Value;
        public UnityEvent<float> onValueChanged { get; } = new();

        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (value == m_Value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : Graphic
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        string m_Text = "";
        public UnityEvent<string> onValueChanged { get; } = new();
        public UnityEvent<string> onSubmit { get; } = new();
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (value == m_Text) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Here focus is set at once, whereas Unity's ActivateInputField defers it, so isFocused
        /// there turns true only on the field's next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        int m_Value;
        public List<OptionData> options { get; } = new();
        public UnityEvent<int> onValueChanged { get; } = new();

        /// <summary>Clamped to the options, as the real dropdown does.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, 0, Mathf.Max(options.Count - 1, 0));
                if (value == m_Value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Only the list is cleared here, and value keeps its number. Unity's dropdown ClearOptions
        /// also sets the value back to 0 without calling onValueChanged.
        /// </summary>
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> texts) { foreach (var text in texts) options.Add(new OptionData(text)); }
    }
}
