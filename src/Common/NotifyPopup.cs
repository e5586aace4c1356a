using System;
using Windows.ApplicationModel.Core;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;

namespace DalbeTo.Common
{
    /// <summary>
    /// A message shown over the page for a few seconds; it then closes itself.
    /// </summary>
    public class NotifyPopup
    {
        private static readonly TimeSpan showTime = TimeSpan.FromSeconds(3);
        private readonly string message;

        public NotifyPopup(string message)
        {
            this.message = message;
        }

        public void Show()
        {
            // Shown from the UI thread and from capture events off it, so the popup is built and
            // opened on the main view's dispatcher.
            _ = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                var popup = new Popup
                {
                    HorizontalOffset = 20,
                    VerticalOffset = 20,
                    Child = new Border
                    {
                        Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x20, 0x20, 0x20)),
                        Padding = new Thickness(16, 8, 16, 8),
                        Child = new TextBlock
                        {
                            Text = message,
                            Foreground = new SolidColorBrush(Colors.White),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                };
                var timer = new DispatcherTimer { Interval = showTime };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    popup.IsOpen = false;
                };
                popup.IsOpen = true;
                timer.Start();
            });
        }
    }
}
