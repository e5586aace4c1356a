using Windows.UI.ViewManagement;

namespace DalbeTo
{
    public class FullscreenModeHelper
    {
        /// <summary>
        /// Leaves full-screen mode when the view is in it, else asks to enter it; the system may
        /// refuse the request.
        /// </summary>
        public void ToggleFullScreenMode()
        {
            var view = ApplicationView.GetForCurrentView();
            if (view.IsFullScreenMode)
            {
                view.ExitFullScreenMode();
            }
            else
            {
                view.TryEnterFullScreenMode();
            }
        }
    }
}
