// Stand-in for Unity's Input System: a PlayerInput holds named actions, each bound to script
// methods that get a CallbackContext with the action's value.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object m_Value;
            public CallbackContext(object value) => m_Value = value;

            public T ReadValue<T>() where T : struct => m_Value switch
            {
                T value => value,
                Vector2 v when typeof(T) == typeof(float) => (T)(object)v.magnitude,
                float f when typeof(T) == typeof(Vector2) => (T)(object)new Vector2(f, 0),
                _ => default,
            };
        }
    }

    public class PlayerInput : Behaviour
    {
        /// <summary>One script method called with an action's value, kept as data so a clone points at its own scripts.</summary>
        [Serializable]
        public class Binding
        {
            public string action;
            public Component target;
            public string method;

            public void Invoke(object value) =>
                target.GetType().GetMethod(method, new[] { typeof(InputAction.CallbackContext) })!
                    .Invoke(target, new object[] { new InputAction.CallbackContext(value) });
        }

        public List<Binding> bindings = new();

        public static IEnumerable<PlayerInput> all => Engine.Live<PlayerInput>().Where(input => input.isActiveAndEnabled);

        public void Bind(string action, Component target, string method) =>
            bindings.Add(new Binding { action = action, target = target, method = method });

        /// <summary>Calls the action's bound methods, as the device would; a disabled PlayerInput calls none.</summary>
        public void Trigger(string action, object value)
        {
            if (!isActiveAndEnabled) return;
            foreach (var binding in bindings.Where(b => b.action == action && b.target != null).ToList())
            {
                try
                {
                    binding.Invoke(value);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }
}
