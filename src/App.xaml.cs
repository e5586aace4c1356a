/*
 * Starts the app: Main gives Application.Start a factory that builds App, and OnLaunched then
 * shows MainPage. OnLaunched reuses the window's Frame or creates one, navigates it to MainPage
 * with the launch arguments only while it is empty, and activates the window. VideoMode names the
 * two choices that VideoModeItem presents.
 */
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace DalbeTo
{
    public enum VideoMode { FAVOR_PERFORMANCE, FAVOR_RESOLUTION };

    sealed partial class App : Application
    {
        public App()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// MainPage reads Frame.CurrentSourcePageType, so it is shown in a Frame that fills the
        /// window.
        /// </summary>
        protected override void OnLaunched(LaunchActivatedEventArgs e)
        {
            Frame rootFrame = Window.Current.Content as Frame;
            if (rootFrame == null)
            {
                rootFrame = new Frame();
                Window.Current.Content = rootFrame;
            }
            // A launch while the frame already holds a page leaves that page in place, and the
            // window is activated in both cases.
            if (rootFrame.Content == null)
            {
                rootFrame.Navigate(typeof(MainPage), e.Arguments);
            }
            Window.Current.Activate();
        }
    }

    public static class Program
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", " 10.0.19041.1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        static void Main(string[] args)
        {
            global::Windows.UI.Xaml.Application.Start((p) => new App());
        }
    }
}
