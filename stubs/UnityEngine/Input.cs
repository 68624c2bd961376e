// Stand-in for Unity (Input System devices and actions, old Input, KeyCode): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public class InputControl
    {
        public string name { get; private set; }
        public InputDevice device { get; private set; }
        internal Vector2 next, now, last;
        InputControl parent;
        internal readonly Dictionary<string, InputControl> kids = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        // A device's controls are made on first use by Unity's names ("w", "leftShift", "scroll", "leftStick"...);
        // a control's parts ("x", "y", "up", "down", "left", "right") read and set its vector.
        public InputControl this[string path]
        {
            get
            {
                int i = path.IndexOf('/');
                string n = i < 0 ? path : path.Substring(0, i);
                if (!kids.TryGetValue(n, out InputControl c))
                {
                    // Any name makes a new control here, where Unity's InputControl indexer throws
                    // KeyNotFoundException for a path the device does not have.
                    kids[n] = c = new InputControl { name = n, device = device ?? (InputDevice)this, parent = this };
                }
                return i < 0 ? c : c[path.Substring(i + 1)];
            }
        }

        bool IsPart => !(parent is InputDevice);
        float Sign => name == "down" || name == "left" ? -1 : 1;
        bool OnX => name == "x" || name == "left" || name == "right";

        internal Vector2 Get(bool before)
        {
            if (!IsPart)
            {
                return before ? last : now;
            }
            Vector2 s = parent.Get(before);
            float v = (OnX ? s.x : s.y) * Sign;
            return new Vector2(name.Length > 1 ? Mathf.Max(v, 0) : v, 0);
        }

        // The host's setter: 1 pressed, 0 released; an axis's value; a stick's vector. Latched by InputSystem.Update().
        public void Set(float value)
        {
            if (IsPart)
            {
                if (OnX) parent.next.x = value * Sign;
                else parent.next.y = value * Sign;
            }
            else
            {
                next = name == "scroll" ? new Vector2(0, value) : new Vector2(value, 0);
            }
        }

        public bool isPressed => Get(false).magnitude >= 0.5f;
        public bool wasPressedThisFrame => isPressed && Get(true).magnitude < 0.5f;
    }

    public class InputDevice : InputControl
    {
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// current is never null in this stub, and neither are Mouse.current and Gamepad.current
        /// below; Unity gives null while no such device is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad();
    }

    public static class InputSystem
    {
        static readonly InputDevice[] devices = { Keyboard.current, Mouse.current, Gamepad.current };
        internal static readonly List<InputAction> enabled = new List<InputAction>();

        // Called by HostLoop.Frame at the start of each frame: latches what the host set, then runs the enabled actions.
        public static void Update()
        {
            foreach (InputControl c in devices.SelectMany(d => d.kids.Values))
            {
                c.last = c.now;
                c.now = c.next;
                if (c.name == "scroll" || c.name == "delta")
                {
                    c.next = Vector2.zero;
                }
            }
            foreach (InputAction a in enabled.ToArray())
            {
                if (a.enabled)
                {
                    a.Tick();
                }
            }
        }

        internal static void Reset()
        {
            foreach (InputControl c in devices.SelectMany(d => d.kids.Values))
            {
                c.next = c.now = c.last = Vector2.zero;
            }
            foreach (InputAction a in enabled.ToArray())
            {
                a.Disable();
            }
        }
    }

    public class InputAction
    {
        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;
        readonly List<Dictionary<string, InputControl>> bindings = new List<Dictionary<string, InputControl>>();
        Vector2 value;
        InputControl control;
        bool pressed, down, up;

        public InputAction(string name, InputActionType type, string binding)
        {
            this.name = name;
            this.type = type;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        static InputControl Resolve(string path)
        {
            int i = path.IndexOf('/');
            // Every device name other than <Keyboard> and <Mouse>, even one that means some other
            // device, binds to the gamepad here; Unity matches the layout named in the path to a
            // device of that layout.
            InputDevice d = path.Substring(0, i) switch { "<Keyboard>" => Keyboard.current, "<Mouse>" => Mouse.current, _ => Gamepad.current };
            return d[path.Substring(i + 1)];
        }

        public void AddBinding(string path)
        {
            bindings.Add(new Dictionary<string, InputControl> { [""] = Resolve(path) });
        }

        /// <summary>
        /// The composite name is ignored here: Tick picks the kind of composite from its part
        /// names, whereas Unity builds the composite type that the name gives, such as 2DVector or
        /// 1DAxis.
        /// </summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            var parts = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
            bindings.Add(parts);
            return new CompositeSyntax(parts);
        }

        public class CompositeSyntax
        {
            readonly Dictionary<string, InputControl> parts;
            internal CompositeSyntax(Dictionary<string, InputControl> parts) { this.parts = parts; }

            public CompositeSyntax With(string part, string path)
            {
                parts[part] = Resolve(path);
                return this;
            }
        }

        static float P(Dictionary<string, InputControl> b, string part) => b.TryGetValue(part, out InputControl c) ? c.Get(false).x : 0;

        internal void Tick()
        {
            Vector2 best = Vector2.zero;
            foreach (Dictionary<string, InputControl> b in bindings)
            {
                Vector2 v = b.TryGetValue("", out InputControl c) ? c.Get(false)
                    : b.ContainsKey("up") || b.ContainsKey("right") ? Vector2.ClampMagnitude(new Vector2(P(b, "right") - P(b, "left"), P(b, "up") - P(b, "down")), 1)
                    : new Vector2(P(b, "positive") - P(b, "negative"), 0);
                if (v.magnitude > best.magnitude)
                {
                    best = v;
                    control = c ?? b.Values.OrderByDescending(p => p.Get(false).magnitude).First();
                }
            }
            Vector2 old = value;
            bool was = pressed;
            value = best;
            pressed = value.magnitude >= 0.5f;
            down = pressed && !was;
            up = was && !pressed;
            var ctx = new CallbackContext(this, control);
            if (type == InputActionType.Button)
            {
                if (down)
                {
                    performed?.Invoke(ctx);
                }
                return;
            }
            // Going back to zero raises nothing here, for either action type; Unity raises
            // canceled then.
            if (value != old && value != Vector2.zero)
            {
                performed?.Invoke(ctx);
            }
        }

        public void Enable()
        {
            if (!enabled)
            {
                enabled = true;
                InputSystem.enabled.Add(this);
            }
        }

        public void Disable()
        {
            if (enabled)
            {
                enabled = false;
                InputSystem.enabled.Remove(this);
                value = Vector2.zero;
                pressed = down = up = false;
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct => typeof(TValue) == typeof(Vector2) ? (TValue)(object)value : (TValue)(object)value.x;
        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => down;
        public bool WasReleasedThisFrame() => up;

        public readonly struct CallbackContext
        {
            public InputAction action { get; }
            public InputControl control { get; }
            public CallbackContext(InputAction action, InputControl control) { this.action = action; this.control = control; }
        }
    }

    public class InputActionMap
    {
        public string name { get; }
        public List<InputAction> actions { get; } = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type, string binding = null)
        {
            var a = new InputAction(name, type, binding);
            actions.Add(a);
            return a;
        }

        public InputAction FindAction(string name) => actions.Find(a => a.name == name);
        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }
}

namespace UnityEngine
{
    public enum KeyCode { Delete, LeftShift, C, T, U }

    public static class Input
    {
        static InputControl Key(string name) => Keyboard.current[name];
        public static bool GetKey(KeyCode key) => Key(key.ToString()).isPressed;
        public static bool GetKeyDown(KeyCode key) => Key(key.ToString()).wasPressedThisFrame;

        static float Axis(string neg, string pos, string neg2, string pos2) =>
            Mathf.Clamp(Key(pos).Get(false).x + Key(pos2).Get(false).x - Key(neg).Get(false).x - Key(neg2).Get(false).x, -1, 1);

        /// <summary>
        /// The clamped key sum is returned at once, like Unity's GetAxisRaw, whereas Unity's
        /// GetAxis eases toward it over frames; an axis name that is not set up gives 0 here, where
        /// Unity throws ArgumentException.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis("a", "d", "leftArrow", "rightArrow"),
            "Vertical" => Axis("s", "w", "downArrow", "upArrow"),
            _ => 0
        };
    }
}
