using System.Windows.Forms;

namespace RenriLix
{
    /// <summary>
    /// The state of one key as GetKeyState reports it.
    /// </summary>
    public struct KeyStateInfo
    {
        private Keys key;
        private bool isPressed;
        private bool isToggled;

        public KeyStateInfo(Keys key, bool isPressed, bool isToggled)
        {
            this.key = key;
            this.isPressed = isPressed;
            this.isToggled = isToggled;
        }

        public bool IsPressed
        {
            get { return isPressed; }
        }
    }
}
