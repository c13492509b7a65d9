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

        /// <summary>
        /// The throwIfNotFound argument is ignored, so a missing map always gives null, unlike the
        /// Input System, which throws an ArgumentException when that argument is true.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));

        public void Enable() => maps.ForEach(m => m.Enable());
        public void Disable() => maps.ForEach(m => m.Disable());
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> list = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public bool enabled => list.Any(a => a.enabled);

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            list.Add(action);
            return action;
        }

        /// <summary>
        /// The throwIfNotFound argument is ignored, so a missing action always gives null, unlike
        /// the Input System, which throws an ArgumentException when that argument is true.
        /// </summary>
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false) =>
            list.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase));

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
        public event Action<CallbackContext> performed;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public bool IsPressed() => enabled && pressed.Contains(name);

        // Only Vector2 values (Move, Look) are read.
        public T ReadValue<T>() where T : struct =>
            enabled ? (T)(object)(values.TryGetValue(name, out Vector2 v) ? v : Vector2.zero) : default;

        // Host: a press fires performed once on every enabled action of that name.
        internal static void HostPress(string name, bool down)
        {
            if (!down)
            {
                pressed.Remove(name);
                return;
            }
            pressed.Add(name);
            foreach (InputAction a in all.Where(a => a.enabled && a.name == name).ToArray())
                a.performed?.Invoke(new CallbackContext(true));
        }

        // Host reset: nothing pressed, and every action off with no listeners from the old objects.
        internal static void ClearInput()
        {
            pressed.Clear();
            values.Clear();
            foreach (InputAction a in all)
            {
                a.enabled = false;
                a.performed = null;
            }
        }

        public struct CallbackContext
        {
            internal CallbackContext(bool performed) { this.performed = performed; }

            public bool performed { get; }
        }
    }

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
