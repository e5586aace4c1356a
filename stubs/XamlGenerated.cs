// Stand-in, compiled only by the check in tests/: on Windows the XAML compiler generates this part
// of App and MainPage from App.xaml and MainPage.xaml. It loads the markup as the generated code
// does, declares a field for each x:Name that the code uses, and wires the handlers that the
// markup names, so that their signatures are checked here too. Keep it in step with the .xaml
// files. Nothing here runs it: a Windows Runtime call throws on this machine.
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;

namespace DalbeTo
{
    partial class App
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///App.xaml"), ComponentResourceLocation.Application);
        }
    }

    partial class MainPage : IComponentConnector
    {
        private CaptureElement capturePreview;
        private Slider VolumeSlider;
        private Slider ContrastSlider;
        private Slider BrightnessSlider;
        private Slider HubSlider;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("ms-appx:///MainPage.xaml"), ComponentResourceLocation.Application);
        }

        /// <summary>
        /// Called by the framework while it loads the markup, once for each named or wired element.
        /// </summary>
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((Page)target).Loaded += page_Loaded;
                    break;
                case 2:
                    capturePreview = (CaptureElement)target;
                    capturePreview.DoubleTapped += capturePreview_DoubleTapped;
                    capturePreview.PointerMoved += capturePreview_PointerMoved;
                    break;
                case 3:
                    ((StackPanel)target).PointerEntered += StackPanel_PointerEntered;
                    break;
                case 4:
                    ((ButtonBase)target).Click += CreditsButton_Click;
                    break;
                case 5:
                    ((ButtonBase)target).Click += ResetButton_Click;
                    break;
                case 6:
                    VolumeSlider = (Slider)target;
                    VolumeSlider.PointerReleased += VolumeSlider_PointerReleased;
                    break;
                case 7:
                    ContrastSlider = (Slider)target;
                    ContrastSlider.PointerReleased += ContrastSlider_PointerReleased;
                    break;
                case 8:
                    BrightnessSlider = (Slider)target;
                    BrightnessSlider.PointerReleased += BrightnessSlider_PointerReleased;
                    break;
                case 9:
                    HubSlider = (Slider)target;
                    HubSlider.PointerReleased += HubSlider_PointerReleased;
                    break;
                case 10:
                    ((ButtonBase)target).Click += SettingsButton_Click;
                    break;
                case 11:
                    ((ButtonBase)target).Click += ScreenshotButton_Click;
                    break;
                case 12:
                    ((ButtonBase)target).Click += MicrophoneButton_Click;
                    break;
                case 13:
                    ((ButtonBase)target).Click += RecordVideoButton_Click;
                    break;
                case 14:
                    ((ButtonBase)target).Click += ButtonGoToWebsite_Click;
                    break;
            }
        }
    }
}
