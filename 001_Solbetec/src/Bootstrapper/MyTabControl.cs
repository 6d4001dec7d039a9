/*
 * A tab control that, while DisableKeyboardShortcuts is true (the default), drops four exact
 * KeyData combinations in OnKeyDown before TabControl handles them; all other keys pass through
 * unchanged.
 */
using System.Windows.Forms;

namespace Bootstrapper
{
    class MyTabControl : TabControl
    {
        private bool disableKeyboardShortcuts = true;
        public bool DisableKeyboardShortcuts
        {
            get { return disableKeyboardShortcuts; }
            set { disableKeyboardShortcuts = value; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (disableKeyboardShortcuts)
            {
                // Only exact matches are dropped, so adding any other modifier lets the key
                // through. Returning early skips base.OnKeyDown, so neither the base handling nor
                // KeyDown subscribers see these keys.
                if (
                    e.KeyData == (Keys.Back | Keys.Control | Keys.LButton) ||
                    e.KeyData == (Keys.Back | Keys.Control | Keys.LButton | Keys.Shift) ||
                    e.KeyData == (Keys.Space | Keys.Control | Keys.RButton) ||
                    e.KeyData == (Keys.Space | Keys.Control | Keys.LButton)
                    )
                {
                    return;
                }
            }
            base.OnKeyDown(e);
        }
    }
}
