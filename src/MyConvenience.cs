using OpenTK;
using OpenTK.Input;

namespace MELNEDOR
{
    /// <summary>
    /// Input helper: keeps this frame's and the last frame's keyboard and left button, so a press
    /// is seen only in the frame in which it goes down.
    /// </summary>
    static class MyConvenience
    {
        static GameWindow window;
        static KeyboardState keys, oldKeys;
        static bool mouse, oldMouse;

        public static void Initialize(GameWindow window)
        {
            MyConvenience.window = window;
        }

        public static void Update()
        {
            // The global keyboard state, since the window's own device sees no keys while the
            // window has no focus.
            keys = Keyboard.GetState();
            mouse = window.Mouse[MouseButton.Left];
        }

        public static bool KeyPress(Key key)
        {
            return keys[key] && !oldKeys[key];
        }

        public static bool MouseClick()
        {
            return mouse && !oldMouse;
        }

        public static void UpdateAfter()
        {
            oldKeys = keys;
            oldMouse = mouse;
        }
    }
}
