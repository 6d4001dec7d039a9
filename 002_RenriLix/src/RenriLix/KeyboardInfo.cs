/*
 * Reads a key's state through the Win32 GetKeyState call and reduces the returned short to two
 * flags, pressed and toggled, which it returns as a KeyStateInfo.
 */
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace RenriLix
{
    public class KeyboardInfo
    {
        [DllImport("user32")]
        private static extern short GetKeyState(int vKey);

        private KeyboardInfo() { }

        public static KeyStateInfo GetKeyState(Keys key)
        {

            short keyState = GetKeyState((int)key);

            int loByte = Low(keyState);
            int hiByte = High(keyState);

            bool isToggled = (loByte == 1);
            bool isPressed = (hiByte == 1);

            return new KeyStateInfo(key, isPressed, isToggled);
        }

        private static int High(int keyState)
        {
            // The short is widened with its sign, so a pressed key, whose high bit is set, is
            // negative and gives -1 >> 16 & 1 = 1, while any positive value shifts to 0.
            return (keyState > 0) ? keyState >> 16 : (keyState >> 16 & 1);
        }

        private static int Low(int keyState)
        {
            return keyState & 1;
        }
    }
}
