// Stand-in for Unity's Input System (not Unity's code): the actions asset from its JSON, actions, bindings and devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }

        // At the start of a frame every control takes the state the host set for it.
        internal static void Latch()
        {
            foreach (InputDevice d in new InputDevice[] { Keyboard.current, Mouse.current, Gamepad.current })
                foreach (ButtonControl c in d?.controls.Values ?? Enumerable.Empty<ButtonControl>())
                {
                    c.wasPressed = c.isPressed;
                    c.value = c.next;
                }
        }
    }

    public class InputControl
    {
        internal Vector2 value, next;
        public InputDevice device { get; internal set; }
    }

    public class ButtonControl : InputControl
    {
        internal bool wasPressed;
        public bool isPressed => value.magnitude >= 0.5f;
        public bool wasPressedThisFrame => isPressed && !wasPressed;
    }

    public class InputDevice
    {
        internal readonly Dictionary<string, ButtonControl> controls = new Dictionary<string, ButtonControl>(StringComparer.OrdinalIgnoreCase);

        internal ButtonControl Control(string name) =>
            controls.TryGetValue(name, out ButtonControl c) ? c : controls[name] = new ButtonControl { device = this };
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl escapeKey => Control("escape");
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton => Control("leftButton");
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
    }

    public class InputActionAsset : Object
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        // Reads Unity's .inputactions JSON: maps with their actions and bindings, composites with their parts.
        public static InputActionAsset FromJson(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            var asset = new InputActionAsset { name = doc.RootElement.GetProperty("name").GetString() };
            foreach (JsonElement m in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap { name = m.GetProperty("name").GetString() };
                foreach (JsonElement a in m.GetProperty("actions").EnumerateArray())
                    map.actions.Add(new InputAction { name = a.GetProperty("name").GetString() });
                InputAction.Binding composite = null;
                foreach (JsonElement b in m.GetProperty("bindings").EnumerateArray())
                {
                    string path = b.GetProperty("path").GetString();
                    if (b.TryGetProperty("isPartOfComposite", out JsonElement part) && part.GetBoolean())
                    {
                        composite.parts[b.GetProperty("name").GetString()] = path;
                        continue;
                    }
                    composite = new InputAction.Binding { path = path };
                    if (b.TryGetProperty("isComposite", out JsonElement c) && c.GetBoolean()) composite.parts = new Dictionary<string, string>();
                    map.FindAction(b.GetProperty("action").GetString())?.bindings.Add(composite);
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            Found(maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)), throwIfNotFound, $"action map '{nameOrId}' in '{name}'");

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            return Found(action, throwIfNotFound, $"action '{actionNameOrId}' in '{name}'");
        }

        internal static T Found<T>(T item, bool throwIfNotFound, string what) where T : class =>
            item ?? (throwIfNotFound ? throw new ArgumentException("Cannot find " + what) : null);
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();
        public string name { get; internal set; }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            InputActionAsset.Found(actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)),
                throwIfNotFound, $"action '{actionNameOrId}' in map '{name}'");
    }

    public class InputAction
    {
        internal class Binding
        {
            internal string path;
            internal Dictionary<string, string> parts;
        }

        internal readonly List<Binding> bindings = new List<Binding>();
        bool enabled;
        public string name { get; internal set; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = Strongest().value;
            return typeof(TValue) == typeof(float) ? (TValue)(object)v.x : (TValue)(object)v;
        }

        public bool IsPressed() => Strongest().value.magnitude >= 0.5f;
        public bool WasPressedThisFrame() => enabled && bindings.Any(b => b.parts == null && Resolve(b.path)?.wasPressedThisFrame == true);

        public InputControl activeControl
        {
            get
            {
                var (value, control) = Strongest();
                return value.sqrMagnitude > 0f ? control : null;
            }
        }

        // The most actuated binding wins; a disabled action reads zero.
        (Vector2 value, InputControl control) Strongest() =>
            enabled ? bindings.Select(Read).OrderByDescending(r => r.value.sqrMagnitude).FirstOrDefault() : default;

        static (Vector2 value, InputControl control) Read(Binding b)
        {
            if (b.parts == null)
            {
                ButtonControl c = Resolve(b.path);
                return (c?.value ?? Vector2.zero, c);
            }
            ButtonControl Part(string n) => b.parts.TryGetValue(n, out string p) ? Resolve(p) : null;
            float X(string n) => Part(n)?.value.x ?? 0f;
            var v = new Vector2(X("right") - X("left"), X("up") - X("down"));
            InputControl strongest = b.parts.Keys.Select(Part).Where(c => c != null).OrderByDescending(c => c.value.x).FirstOrDefault();
            return (v.magnitude > 1f ? v.normalized : v, strongest);
        }

        static ButtonControl Resolve(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            InputDevice device = path.Substring(0, slash) switch
            {
                "<Keyboard>" => Keyboard.current,
                "<Mouse>" => Mouse.current,
                "<Gamepad>" => Gamepad.current,
                _ => null
            };
            return device?.Control(path.Substring(slash + 1));
        }
    }

    public class InputActionReference : Object
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
    }
}
