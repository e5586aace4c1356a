using Windows.System;
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace DalbeTo
{
    /// <summary>
    /// Raises AdvancedModeToggled when the user presses Ctrl+Shift+A in the window.
    /// </summary>
    public class AdvancedModeHelper
    {
        public event Notify AdvancedModeToggled;

        public AdvancedModeHelper()
        {
            Window.Current.CoreWindow.KeyDown += CoreWindow_KeyDown;
        }

        private void CoreWindow_KeyDown(CoreWindow sender, KeyEventArgs args)
        {
            // A key held down repeats KeyDown; only the first press toggles.
            if (args.VirtualKey == VirtualKey.A && !args.KeyStatus.WasKeyDown
                && isKeyDown(sender, VirtualKey.Control) && isKeyDown(sender, VirtualKey.Shift))
            {
                AdvancedModeToggled?.Invoke();
            }
        }

        private static bool isKeyDown(CoreWindow window, VirtualKey key)
        {
            return window.GetKeyState(key).HasFlag(CoreVirtualKeyStates.Down);
        }
    }
}
