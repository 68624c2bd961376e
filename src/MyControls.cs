/*
 * Builds one action map, PlayerControl, in code, giving each action keyboard or mouse and gamepad
 * bindings, and hands the actions out by name through the PlayerControlActions view. Each instance
 * owns its own map. A component that creates one therefore enables and disables it itself, as
 * CameraPivotCtrl and Speech do in OnEnable and OnDisable.
 */
using UnityEngine.InputSystem;

// The game's input actions, in the shape of the class Unity generates from an input actions asset.
public class MyControls
{
    private readonly InputActionMap m_PlayerControl = new InputActionMap("PlayerControl");

    public MyControls()
    {
        // No direct binding: the WASD composite makes a Vector2, W giving (0, 1) and A giving (-1,
        // 0), and the left stick feeds the same action.
        InputAction move = m_PlayerControl.AddAction("Move", InputActionType.Value);
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        move.AddBinding("<Gamepad>/leftStick");

        // Mouse delta. CameraPivotCtrl scales it by lookSpeed and sensitivity, so a delta x of 2
        // turns the pivot 2 × 0.15 = 0.3 degrees at sensitivity 1.
        m_PlayerControl.AddAction("Look", InputActionType.Value, "<Mouse>/delta");
        m_PlayerControl.AddAction("Run", InputActionType.Button, "<Keyboard>/leftShift").AddBinding("<Gamepad>/leftStickPress");
        m_PlayerControl.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape").AddBinding("<Gamepad>/start");
        m_PlayerControl.AddAction("Pick", InputActionType.Button, "<Mouse>/leftButton").AddBinding("<Gamepad>/rightTrigger");
        m_PlayerControl.AddAction("Select", InputActionType.Button, "<Mouse>/rightButton").AddBinding("<Gamepad>/leftTrigger");

        InputAction scroll = m_PlayerControl.AddAction("Scroll", InputActionType.Value, "<Mouse>/scroll/y");
        // The d-pad adds to the wheel, down giving -1 and up +1.
        scroll.AddCompositeBinding("1DAxis")
            .With("Negative", "<Gamepad>/dpad/down")
            .With("Positive", "<Gamepad>/dpad/up");

        InputAction yaw = m_PlayerControl.AddAction("Yaw", InputActionType.Value);
        // Q gives -1 and E +1; the right stick's x is a second source.
        yaw.AddCompositeBinding("1DAxis")
            .With("Negative", "<Keyboard>/q")
            .With("Positive", "<Keyboard>/e");
        yaw.AddBinding("<Gamepad>/rightStick/x");

        m_PlayerControl.AddAction("Release", InputActionType.Button, "<Keyboard>/f").AddBinding("<Gamepad>/buttonWest");
        m_PlayerControl.AddAction("Change", InputActionType.Button, "<Keyboard>/r").AddBinding("<Gamepad>/buttonEast");
        m_PlayerControl.AddAction("Next", InputActionType.Button, "<Keyboard>/space").AddBinding("<Gamepad>/buttonSouth");
    }

    public PlayerControlActions PlayerControl => new PlayerControlActions(this);

    public void Enable()
    {
        m_PlayerControl.Enable();
    }

    public void Disable()
    {
        m_PlayerControl.Disable();
    }

    public struct PlayerControlActions
    {
        private MyControls m_Wrapper;

        public PlayerControlActions(MyControls wrapper)
        {
            m_Wrapper = wrapper;
        }

        /// <summary>
        /// Each lookup is by name in the map, so these names must match the ones added in the
        /// constructor; a name no action has gives null.
        /// </summary>
        public InputAction Move => m_Wrapper.m_PlayerControl.FindAction("Move");
        public InputAction Look => m_Wrapper.m_PlayerControl.FindAction("Look");
        public InputAction Run => m_Wrapper.m_PlayerControl.FindAction("Run");
        public InputAction Pause => m_Wrapper.m_PlayerControl.FindAction("Pause");
        public InputAction Pick => m_Wrapper.m_PlayerControl.FindAction("Pick");
        public InputAction Select => m_Wrapper.m_PlayerControl.FindAction("Select");
        public InputAction Scroll => m_Wrapper.m_PlayerControl.FindAction("Scroll");
        public InputAction Yaw => m_Wrapper.m_PlayerControl.FindAction("Yaw");
        public InputAction Release => m_Wrapper.m_PlayerControl.FindAction("Release");
        public InputAction Change => m_Wrapper.m_PlayerControl.FindAction("Change");
        public InputAction Next => m_Wrapper.m_PlayerControl.FindAction("Next");
    }
}
