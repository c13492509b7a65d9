// Stand-in for the Unity engine (not the engine): Input System action assets, maps, actions and PlayerInput; the host presses actions by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : Object
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException("Cannot find action map '" + nameOrId + "'") : null);

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> list = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public bool enabled => list.Any(a => a.enabled);
        public IReadOnlyList<InputAction> actions => list;

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            list.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false) =>
            list.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException("Cannot find action '" + nameOrId + "'") : null);

        public void Enable() => list.ForEach(a => a.Enable());
        public void Disable() => list.ForEach(a => a.Disable());
    }

    public sealed class InputAction
    {
        static readonly List<InputAction> all = new List<InputAction>();
        static readonly HashSet<string> pressed = new HashSet<string>();
        internal static readonly Dictionary<string, Vector2> values = new Dictionary<string, Vector2>();

        public InputAction(string name = null)
        {
            this.name = name;
            all.Add(this);
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public bool IsPressed() => enabled && pressed.Contains(name);

        public T ReadValue<T>() where T : struct
        {
            if (!enabled) return default;
            if (typeof(T) == typeof(Vector2)) return (T)(object)(values.TryGetValue(name, out Vector2 v) ? v : Vector2.zero);
            if (typeof(T) == typeof(float)) return (T)(object)(pressed.Contains(name) ? 1f : 0f);
            return default;
        }

        // Host: a press fires started then performed once on every enabled action of that name; a release fires canceled.
        internal static void HostPress(string name, bool down)
        {
            if (down) pressed.Add(name);
            else pressed.Remove(name);
            foreach (InputAction a in all.Where(a => a.enabled && a.name == name).ToArray())
            {
                if (down)
                {
                    a.started?.Invoke(new CallbackContext(a, InputActionPhase.Started));
                    a.performed?.Invoke(new CallbackContext(a, InputActionPhase.Performed));
                }
                else a.canceled?.Invoke(new CallbackContext(a, InputActionPhase.Canceled));
            }
        }

        // Host reset: nothing pressed, and every action off with no listeners from the old objects.
        internal static void ClearInput()
        {
            pressed.Clear();
            values.Clear();
            foreach (InputAction a in all)
            {
                a.enabled = false;
                a.started = a.performed = a.canceled = null;
            }
        }

        public struct CallbackContext
        {
            readonly InputActionPhase phase;
            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public InputAction action { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    // Enables its asset's maps while enabled.
    public class PlayerInput : MonoBehaviour
    {
        InputActionAsset asset;
        public InputActionAsset actions
        {
            get => asset;
            set
            {
                asset = value;
                if (isActiveAndEnabled) asset?.Enable();
            }
        }

        void OnEnable() => asset?.Enable();
        void OnDisable() => asset?.Disable();
    }
}
