/*
 * Runs a capture page that previews video from a capture device, plays its audio through an
 * AudioGraph, and saves photos, recordings and image settings. A device watcher and app lifecycle
 * events (suspending, resuming, entering background, muting) call CleanUpCameraAndAudio to release
 * the MediaCapture and audio graph, and InitAndPreview to rebuild them. Each of these two paths
 * waits on its own static SemaphoreSlim, so overlapping calls run one at a time. Setup builds the
 * camera only while captureManager is null and the audio graph only while _audioGraph is null, so
 * repeated calls leave live objects in place. Bindable properties raise PropertyChanged on the UI
 * dispatcher, and slider releases and the reset button write the current VideoConfig model to a
 * JSON file in local app data.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.ApplicationModel.ExtendedExecution;
using Windows.Devices.Enumeration;
using Windows.Graphics.Display;
using Windows.Media;
using Windows.Media.Audio;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Media.Render;
using Windows.Storage;
using Windows.System;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Imaging;
using DalbeTo.Common;

namespace DalbeTo
{
    public sealed partial class MainPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Set true once InitCamera has initialized a capture; App_Resuming and the sound-level
        /// handler read it to decide whether to rebuild.
        /// </summary>
        bool _initialized = false;
        /// <summary>
        /// Set by EnumerationCompleted, so DeviceWatcher_Added skips RecordVideoHelper.InitVideo
        /// for the devices reported during the watcher's first enumeration.
        /// </summary>
        bool _newInitialized = false;
        bool _isShowRecordingButton = false;
        /// <summary>
        /// Pointer cursor captured in the constructor; isMenuVisible restores it when the menu
        /// shows and sets the cursor to null to hide it when the menu hides.
        /// </summary>
        CoreCursor _coreCursor = null;
        /// <summary>
        /// Each of these static semaphores has a count of one and works as an async lock, shared by
        /// every MainPage instance.
        /// </summary>
        private static SemaphoreSlim CaptureManagerFailedSemaphore = new SemaphoreSlim(1, 1);
        private static SemaphoreSlim SetVedioConfigSemaphore = new SemaphoreSlim(1, 1);
        private static SemaphoreSlim CleanUpSemaphore = new SemaphoreSlim(1, 1);
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Backing field for isDeviceConnected; writing it directly skips the debug log and the
        /// change notification.
        /// </summary>
        public bool _isDeviceConnected = false;
        /// <summary>
        /// The setter posts the change notification to the UI dispatcher without waiting for it.
        /// </summary>
        public RecordVideoHelper RecordVideoHelper
        {
            get
            {
                return _recordVideoHelper;
            }
            set
            {
                _recordVideoHelper = value;
                OnPropertyChangedInUI("RecordVideoHelper");
            }
        }
        /// <summary>
        /// Unlike its neighbours, this setter raises no change notification.
        /// </summary>
        public VideoEncodingHelper VideoEncodingHelper 
        {
            get { return _VideoEncodingHelper;}
            set
            {
                _VideoEncodingHelper = value;
            }
        }

        public VideoConfig VideoConfig
        {
            get
            {
                return _VideoConfig;
            }
            set
            {
                _VideoConfig = value;
                OnPropertyChangedInUI("VideoConfig");
            }
        }
        /// <summary>
        /// The value is stored at once, but the notification runs later on the dispatcher at High
        /// priority; isMenuVisible reads this value to refuse showing the menu while disconnected.
        /// </summary>
        public bool isDeviceConnected
        {
            get
            {
                return _isDeviceConnected;
            }
            set
            {
                _isDeviceConnected = value;
                System.Diagnostics.Debug.WriteLine("_isDeviceConnected " + _isDeviceConnected.ToString());
                _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
                  {
                      OnPropertyChanged("isDeviceConnected");
                  });
            }
        }

        /// <summary>
        /// Null means no audio is playing; StartCaptureAudio builds a graph only when this is null,
        /// and StopCaptureAudio disposes it and sets it back to null.
        /// </summary>
        private Windows.Media.Audio.AudioGraph _audioGraph;
        /// <summary>
        /// Target of volume changes: ChangeVideoConfig sets its OutgoingGain for any type other
        /// than hue, contrast or brightness.
        /// </summary>
        private AudioDeviceOutputNode _audioDeviceOutputNode;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Requested active in the constructor so the display stays on while the page runs.
        /// </summary>
        private DisplayRequest displayRequest;
        /// <summary>
        /// Null means no camera is open; InitCamera creates and initializes it, and
        /// CleanupCameraAsync disposes it and sets it back to null.
        /// </summary>
        private MediaCapture captureManager;
        private bool _isMenuVisible = false;
        private bool _isSettingsOpen = false; 
        private RecordVideoHelper _recordVideoHelper;
        private FullscreenModeHelper fullscreenModeHelper;
        private VideoEncodingHelper _VideoEncodingHelper;
        private VideoConfig _VideoConfig;
        private bool _isAdvancedMode = false;
        private bool _canSelectMicrophone = true;
        private DeviceProfileHelper deviceProfileHelper = new DeviceProfileHelper();
        private readonly SystemMediaTransportControls _systemMediaControls = SystemMediaTransportControls.GetForCurrentView();
        /// <summary>
        /// Holds the extended execution session for as long as the extension is allowed.
        /// </summary>
        private ExtendedExecutionSession session;

        /// <summary>
        /// The setter notifies both isAdvancedMode and isNotAdvancedMode, because the inverse
        /// property has no setter of its own to announce its change.
        /// </summary>
        public bool isAdvancedMode
        {
            get
            {
                return _isAdvancedMode;
            }
            set
            {
                _isAdvancedMode = value;
                Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                      {
                          OnPropertyChanged("isAdvancedMode");
                          OnPropertyChanged("isNotAdvancedMode");
                      });
            }
        }

        public bool isNotAdvancedMode
        {
            get
            {
                return !_isAdvancedMode;
            }
        }
        /// <summary>
        /// Also assigned from OnPropertyChanged whenever recording or microphone state changes.
        /// </summary>
        public bool canSelectMicrophone
        {
            get
            {
                return _canSelectMicrophone;
            }
            set
            {
                _canSelectMicrophone = value;
                Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                {
                    OnPropertyChanged("canSelectMicrophone");
                });
            }
        }
        /// <summary>
        /// Assigned from OnPropertyChanged whenever recording state or menu visibility changes.
        /// </summary>
        public bool isShowRecordingButton
        {
            get
            {
                return _isShowRecordingButton;
            }
            set
            {
                _isShowRecordingButton = value;
                Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                {
                    OnPropertyChanged("isShowRecordingButton");
                });
            }
        }
        /// <summary>
        /// The stored value is true only while a device is connected, and notification and cursor
        /// changes happen only when the stored value changes; for example, setting true while
        /// disconnected stores false and, if it was already false, posts nothing.
        /// </summary>
        public bool isMenuVisible
        {
            get
            {
                return _isMenuVisible;
            }
            set
            {
                var oldValue = _isMenuVisible;
                _isMenuVisible = value && isDeviceConnected;
                if (oldValue != _isMenuVisible)
                {
                    Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                    {
                        OnPropertyChanged("isMenuVisible");
                        // Branches on the requested value, not the stored one, so a true request
                        // that changed the stored value from true to false still restores the
                        // cursor.
                        if (value)
                        {
                            Window.Current.CoreWindow.PointerCursor = _coreCursor;
                        }
                        else
                        {
                            Window.Current.CoreWindow.PointerCursor = null;

                        }
                    });
                }

            }
        }
        /// <summary>
        /// Notifies only when the value actually flips, so repeated assignments of the same value
        /// post nothing.
        /// </summary>
        public bool isSettingsOpen
        {
            get
            {
                return _isSettingsOpen;
            }
            set
            {
                var oldValue = _isSettingsOpen;
                _isSettingsOpen = value;
                if (oldValue != _isSettingsOpen)
                {
                    Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
                    {
                        OnPropertyChanged("isSettingsOpen");
                    });

                }
            }
        }
        /// <summary>
        /// Posts the notification at High priority and returns without waiting, so callers on other
        /// threads can raise UI-bound changes.
        /// </summary>
        private void OnPropertyChangedInUI(string name)
        {
            Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, () =>
                  OnPropertyChanged(name));
        }
        /// <summary>
        /// Besides raising the event, updates the derived flags: the recording button shows while
        /// recording or while the menu is visible, and the microphone can be chosen unless
        /// recording is on and the microphone is active at the same time. This method is also
        /// handed to RecordVideoHelper as a callback.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (name.Equals("isRecording") || name.Equals("isMenuVisible"))
            {
                isShowRecordingButton = RecordVideoHelper.isRecording || isMenuVisible;
            }
            if (name.Equals("isRecording") || name.Equals("isMicrophoneActive"))
            {
                canSelectMicrophone = !RecordVideoHelper.isRecording || !RecordVideoHelper.isMicrophoneActive;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private AdvancedModeHelper advancedModeHelper;
        DeviceWatcher deviceWatcher;
        /// <summary>
        /// Sets itself as DataContext so XAML bindings resolve against these properties. The device
        /// watcher starts before RecordVideoHelper is assigned, but its handlers post their work to
        /// the dispatcher, which runs it only after this constructor has returned on the UI thread.
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
            this.DataContext = this;
            displayRequest = new DisplayRequest();
            displayRequest.RequestActive();
            Application.Current.EnteredBackground += Current_EnteredBackground;
            RegisterEventHandlers();
            RequestExecutionSession();
            deviceProfileHelper = new DeviceProfileHelper();
            setupDeviceWatcher();
            advancedModeHelper = new AdvancedModeHelper();
            advancedModeHelper.AdvancedModeToggled += AdvancedModeHelper_AdvancedModeToggled;
            fullscreenModeHelper = new FullscreenModeHelper();
            VideoEncodingHelper = new VideoEncodingHelper(ChangeVideoMode);
            VideoConfig = new VideoConfig(ChangeVideoConfig);
            // Read before anything hides the cursor, so the saved value is the window's normal
            // cursor.
            _coreCursor = Window.Current.CoreWindow.PointerCursor;
            RecordVideoHelper = new RecordVideoHelper(OnPropertyChanged, ChangeViewDevice);
            // Passing true for handledEventsToo makes these handlers fire even though the sliders
            // mark pointer-released as handled themselves; each release saves the settings model.
            HubSlider.AddHandler(PointerReleasedEvent, new PointerEventHandler(HubSlider_PointerReleased), true);
            BrightnessSlider.AddHandler(PointerReleasedEvent, new PointerEventHandler(BrightnessSlider_PointerReleased), true);
            ContrastSlider.AddHandler(PointerReleasedEvent, new PointerEventHandler(ContrastSlider_PointerReleased), true);
            VolumeSlider.AddHandler(PointerReleasedEvent, new PointerEventHandler(VolumeSlider_PointerReleased), true);
            HideTitleBar();
        }
        /// <summary>
        /// Tears down camera and audio and rebuilds them after a 500 ms pause, all inside one
        /// dispatcher callback.
        /// </summary>
        void Current_EnteredBackground(object sender, Windows.ApplicationModel.EnteredBackgroundEventArgs e)
        {
            _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
              {
                  await CleanUpCameraAndAudio();
                  System.Threading.Thread.Sleep(500);
                  await InitAndPreview();
              });
            System.Diagnostics.Debug.WriteLine("Current_EnteredBackground");
        }
        void Current_LeavingBackground(object sender, Windows.ApplicationModel.LeavingBackgroundEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("Current_LeavingBackground");

        }
        /// <summary>
        /// The deferral holds suspension until cleanup finishes; CleanUpCameraAndAudio catches its
        /// own exceptions, so Complete is reached after a failed cleanup too.
        /// </summary>
        void App_Suspending(object sender, Windows.ApplicationModel.SuspendingEventArgs e)
        {
            var deferral = e.SuspendingOperation.GetDeferral();
            _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
              {
                  await CleanUpCameraAndAudio();
                  deferral.Complete();
              });

        }
        /// <summary>
        /// Started from the constructor without being awaited, so the page keeps loading while the
        /// extension request is pending.
        /// </summary>
        private async void RequestExecutionSession()
        {
            session = new ExtendedExecutionSession();
            session.Reason = ExtendedExecutionReason.Unspecified;
            var result = await session.RequestExtensionAsync();
            // A refused extension is disposed straight away; an allowed one is kept in the session
            // field so it is not collected.
            if (result != ExtendedExecutionResult.Allowed)
            {
                session.Dispose();
                session = null;
            }
        }
        /// <summary>
        /// Re-applies the title bar colours on each activation change and shows a popup with a
        /// fixed message for each of the three activation states.
        /// </summary>
        void Current_Activated(object sender, Windows.UI.Core.WindowActivatedEventArgs e)
        {

            HideTitleBar();
            if (e.WindowActivationState == CoreWindowActivationState.CodeActivated)
            {
                NotifyPopup notifyDialog = new NotifyPopup("获得焦点");
                notifyDialog.Show();
            }
            else if (e.WindowActivationState == CoreWindowActivationState.PointerActivated)
            {
                NotifyPopup notifyDialog = new NotifyPopup("鼠标点获得");
                notifyDialog.Show();
            }
            else if (e.WindowActivationState == CoreWindowActivationState.Deactivated)
            {
                NotifyPopup notifyDialog = new NotifyPopup("没焦点");
                notifyDialog.Show();
            }
        }
        /// <summary>
        /// Sets the title bar and caption button backgrounds to black in both active and inactive
        /// states; the bar itself remains in place.
        /// </summary>
        void HideTitleBar()
        {

            ApplicationViewTitleBar titleBar = Windows.UI.ViewManagement.ApplicationView.GetForCurrentView().TitleBar;
            titleBar.ButtonBackgroundColor = Windows.UI.Colors.Black;
            titleBar.ButtonInactiveBackgroundColor = Windows.UI.Colors.Black;
            titleBar.BackgroundColor = Windows.UI.Colors.Black;
            titleBar.InactiveBackgroundColor = Windows.UI.Colors.Black;
        }
        /// <summary>
        /// Rebuilds only if a camera was initialized earlier in this session; a page that never
        /// opened a camera stays idle on resume.
        /// </summary>
        void App_Resuming(object sender, object e)
        {
            _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
              {
                  if (_initialized)
                  {
                      await InitAndPreview();
                  };
              });
        }
        private void AdvancedModeHelper_AdvancedModeToggled()
        {
            isAdvancedMode = !isAdvancedMode;
        }

        /// <summary>
        /// Watches devices of the video-capture class; Added fires for every device already
        /// present, then EnumerationCompleted, then further Added and Removed events as devices
        /// come and go.
        /// </summary>
        public void setupDeviceWatcher()
        {
            var deviceAqs = Windows.Devices.Enumeration.DeviceInformation.GetAqsFilterFromDeviceClass(Windows.Devices.Enumeration.DeviceClass.VideoCapture);
            deviceWatcher = DeviceInformation.CreateWatcher(deviceAqs);
            deviceWatcher.Added += DeviceWatcher_Added;
            deviceWatcher.Removed += DeviceWatcher_Removed;
            deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
            deviceWatcher.Start();
        }
        void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            _newInitialized = true;
        }
        /// <summary>
        /// Runs on a watcher thread, so all state changes are posted to the UI dispatcher.
        /// </summary>
        void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
            {
                // Connection state is checked again after a removal, because the removed device
                // may not be the adapter.
                isDeviceConnected = await DeviceProfileHelper.isDeviceConnected();
                if (isDeviceConnected)
                {
                    // Still connected after a removal, so only the video selection in
                    // RecordVideoHelper is reloaded and the open capture is left in place.
                    await RecordVideoHelper.InitVideo();
                }
                else
                {
                    await CleanUpCameraAndAudio();
                }
            });
            System.Diagnostics.Debug.WriteLine("Device removed " + args.Id);
        }
        /// <summary>
        /// Waits one second on the watcher thread before checking the connection, then always calls
        /// InitAndPreview, which does nothing unless a device is connected.
        /// </summary>
        void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            Thread.Sleep(TimeSpan.FromSeconds(1));
            _ = Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.High, async () =>
              {
                  isDeviceConnected = await DeviceProfileHelper.isDeviceConnected();
                  // InitVideo runs only for devices added after the first enumeration and only
                  // when RecordVideoHelper.SelectedVideoState is true.
                  if (_newInitialized && RecordVideoHelper.SelectedVideoState)
                  {
                      await RecordVideoHelper.InitVideo();
                  }
                  await InitAndPreview();
              });
            System.Diagnostics.Debug.WriteLine("Device Addded " + args.Id);
        }
        /// <summary>
        /// Holds the semaphore for the whole setup, so concurrent calls queue rather than building
        /// two captures. Each stage runs only when its object is missing: after a full cleanup both
        /// camera and audio are rebuilt, while a call with the camera already open and no audio
        /// graph retries only StartCaptureAudio. Exceptions are only logged, never shown to the
        /// user.
        /// </summary>
        private async void InitAndPreviewCore()
        {
            await semaphore.WaitAsync();
            System.Diagnostics.Debug.WriteLine("InitAndPreview - BEGIN");
            try
            {
                if (isDeviceConnected)
                {
                    if (captureManager == null)
                    {
                        await InitCamera();
                        // The microphone is chosen after InitCamera and before the preview starts.
                        await RecordVideoHelper.ChangeMicrophone();
                        FetchResolutionsAndFramerates();
                        await StartCapturePreview();
                    }
                    if (_audioGraph == null)
                    {
                        await StartCaptureAudio();
                    };
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                System.Diagnostics.Debug.WriteLine("InitAndPreview - END");
                semaphore.Release();
            }
        }
        /// <summary>
        /// Logs the exception and shows its message in a dialog without waiting for the dialog to
        /// close.
        /// </summary>
        void HandleUIError(Exception error)
        {
            System.Diagnostics.Debug.WriteLine(error);
            var msg = new Windows.UI.Popups.MessageDialog(error.Message, "Error");
            _ = msg.ShowAsync();

        }
        /// <summary>
        /// Opens the selected video device together with the audio device from DeviceProfileHelper
        /// in combined audio-and-video mode; a second call while a capture exists does nothing.
        /// </summary>
        async Task InitCamera()
        {
            if (captureManager == null)
            {
                var videoDeviceID = RecordVideoHelper.SelectedVideo.Id;
                var audioDeviceId = await DeviceProfileHelper.GetAudioProfileSupportedDeviceIdAsync();
                var captureInitSettings = new Windows.Media.Capture.MediaCaptureInitializationSettings
                {
                    VideoDeviceId = videoDeviceID,
                    AudioDeviceId = audioDeviceId,
                    StreamingCaptureMode = Windows.Media.Capture.StreamingCaptureMode.AudioAndVideo,
                };

                // A capture that fails to initialize is disposed and not kept, so the next setup
                // tries again.
                captureManager = new MediaCapture();
                try
                {
                    await captureManager.InitializeAsync(captureInitSettings);
                }
                catch
                {
                    captureManager.Dispose();
                    captureManager = null;
                    throw;
                }
                // Runs after a successful initialization, so the settings file is created when a
                // camera first opens.
                await CheckVideoConfig(captureManager);
                captureManager.Failed += CaptureManagerFailed;
                captureManager.CaptureDeviceExclusiveControlStatusChanged += CaptureDeviceExclusiveControlStatusChanged;
                captureManager.CameraStreamStateChanged += CameraStreamStateChanged;
                // Handlers are attached and the flag set only after initialization succeeded; a
                // failure rethrows before reaching here.
                _initialized = true;
            }
        }
        /// <summary>
        /// Writes a default VideoConfigModel to the config file only when no item with that name
        /// exists in local app data; an existing file is left untouched.
        /// </summary>
        private async Task CheckVideoConfig(MediaCapture captureManager)
        {
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
            var fileOrFolder = await storageFolder.TryGetItemAsync(Constants.configFileName);
            if (fileOrFolder == null)
            {
                StorageFile storageFile = await storageFolder.CreateFileAsync(Constants.configFileName, CreationCollisionOption.ReplaceExisting);
                System.Diagnostics.Debug.WriteLine(storageFile.Path);
                var serializer = JsonSerializer.Create();
                var configData = await storageFile.OpenStreamForWriteAsync();
                using StreamWriter writer = new StreamWriter(configData);
                var model = new VideoConfigModel();
                serializer.Serialize(writer, model);
            }
        }
        /// <summary>
        /// Does nothing when there is no open capture or no encoding helper.
        /// </summary>
        public void FetchResolutionsAndFramerates()
        {
            if (captureManager != null && VideoEncodingHelper != null)
            {
                VideoEncodingHelper.FetchAndSetResolutions(captureManager);
            }
        }
        /// <summary>
        /// Only logs the failure, under a semaphore so overlapping failure events log one at a
        /// time; the capture is not rebuilt here.
        /// </summary>
        private async void CaptureManagerFailed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
        {
            await CaptureManagerFailedSemaphore.WaitAsync();
            try
            {
                System.Diagnostics.Debug.WriteLine("errorEventARgs" + errorEventArgs?.ToString());
            }
            finally
            {
                CaptureManagerFailedSemaphore.Release();
            }
        }
        private void CaptureDeviceExclusiveControlStatusChanged(MediaCapture sender, MediaCaptureDeviceExclusiveControlStatusChangedEventArgs arg)
        {
            System.Diagnostics.Debug.WriteLine("CaptureDeviceExclusiveControlStatusChanged" + arg?.ToString());
        }
        private void CameraStreamStateChanged(MediaCapture sender, object arg)
        {
            System.Diagnostics.Debug.WriteLine("CameraStreamStateChanged" + sender.CameraStreamState.ToString());
        }
        /// <summary>
        /// Requires an open captureManager. Encoding properties come from VideoEncodingHelper and
        /// are applied to the preview stream before the source is set and preview starts; if the
        /// helper returns null this throws, and InitAndPreviewCore logs it.
        /// </summary>
        private async Task StartCapturePreview()
        {
            var setting = VideoEncodingHelper.GetVideoEncodingPropertiesBySet(captureManager);
            if (setting == null)
                throw new Exception("No video prop found");

            await captureManager.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoPreview, setting);
            capturePreview.Source = captureManager;
            await captureManager.StartPreviewAsync();
        }

        /// <summary>
        /// Callback given to VideoConfig; the type string picks the control. Hue, contrast and
        /// brightness go to the camera through TrySetValue, whose false result for an unsupported
        /// or out-of-range value is ignored; any other type sets the audio output gain. Each change
        /// is skipped when its target object does not exist.
        /// </summary>
        private void ChangeVideoConfig(double value, string type)
        {
            switch (type)
            {
                case "hue":
                    captureManager?.VideoDeviceController.Hue.TrySetValue(value);
                    break;
                case "contrast":
                    captureManager?.VideoDeviceController.Contrast.TrySetValue(value);
                    break;
                case "brightness":
                    captureManager?.VideoDeviceController.Brightness.TrySetValue(value);
                    break;
                default:
                    if (_audioDeviceOutputNode != null)
                    {
                        _audioDeviceOutputNode.OutgoingGain = value;
                    }
                    break;
            }

        }
        /// <summary>
        /// Callback given to VideoEncodingHelper; restarting the preview makes StartCapturePreview
        /// apply the newly selected encoding properties.
        /// </summary>
        private async Task ChangeVideoMode()
        {
            if (captureManager != null)
            {
                await StopCapturePreview();
                await StartCapturePreview();
            };
        }
        /// <summary>
        /// Callback given to RecordVideoHelper; a full teardown and rebuild makes InitCamera open
        /// the newly selected video device. Nothing happens while no capture is open.
        /// </summary>
        private async Task ChangeViewDevice()
        {
            if (captureManager != null)
            {
                await CleanUpCameraAndAudio();
                await InitAndPreview();
            };
        }
        private async Task StopCapturePreview()
        {
            await captureManager.StopPreviewAsync();
        }
        /// <summary>
        /// Saves a JPEG into the Pictures library; GenerateUniqueName adds a suffix when a file
        /// with the timestamped name already exists. The popup shows the saved path after a
        /// translated label, falling back to "File Address".
        /// </summary>
        private async Task CaptureScreenshot()
        {
            var photo = ImageEncodingProperties.CreateJpeg();
            var fileTimestamp = $"DalbeTo - {FileHelper.GetFileTimestamp()}.jpg";
            var file = await KnownFolders.PicturesLibrary.CreateFileAsync(fileTimestamp, CreationCollisionOption.GenerateUniqueName);
            await captureManager.CapturePhotoToStorageFileAsync(photo, file);

            var translationKey = "VIDEO_ADDRESS";
            var translationText = TranslationHelper.GetString(translationKey, "File Address");

            var notifyPopup = new NotifyPopup($"{translationText}:{file.Path}");
            notifyPopup.Show();
        }

        /// <summary>
        /// Returns the last entry of the available audio properties cast to
        /// AudioEncodingProperties; for a list of three entries the third is returned, and the
        /// result is null for an empty list or when that last entry is not audio.
        /// </summary>
        private AudioEncodingProperties GetAudioEncodingProperties()
        {
            var res = captureManager.AudioDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.Audio);
            AudioEncodingProperties prop = null;
            foreach (IMediaEncodingProperties p in res)
            {
                prop = p as AudioEncodingProperties;
                System.Diagnostics.Debug.WriteLine(p);
            }
            return prop;
        }
        private async void StartCaptureAudio_Click(object sender, RoutedEventArgs e)
        {
            await StartCaptureAudio();
        }
        /// <summary>
        /// Builds the monitoring graph: output to the default audio device, input from the device
        /// DeviceProfileHelper reports, input connected to output, then started. Throws if the
        /// graph cannot be created, leaving _audioGraph null.
        /// </summary>
        private async Task StartCaptureAudio()
        {
            if (_audioGraph == null)
            {
                //Create an AudioGraph with settings
                AudioGraphSettings settings = new AudioGraphSettings(AudioRenderCategory.Media);
                CreateAudioGraphResult result = await AudioGraph.CreateAsync(settings);
                if (result.Status != AudioGraphCreationStatus.Success)
                    throw new Exception("Audio graph not created: " + result.Status);
                _audioGraph = result.Graph;

                //Create an Device Ouput node
                CreateAudioDeviceOutputNodeResult outputResult = await _audioGraph.CreateDeviceOutputNodeAsync();
                _audioDeviceOutputNode = outputResult.DeviceOutputNode;

                //Get capture device for use
                var deviceInputId = await DeviceProfileHelper.getAudioInputDevice();

                CreateAudioDeviceInputNodeResult audioDeviceInputNode = await _audioGraph.CreateDeviceInputNodeAsync(MediaCategory.Media, null, deviceInputId);
                AudioDeviceInputNode inputNode = audioDeviceInputNode.DeviceInputNode;
                // A graph whose nodes were not created is released, so the next setup builds a
                // new one.
                if (outputResult.Status != AudioDeviceNodeCreationStatus.Success || audioDeviceInputNode.Status != AudioDeviceNodeCreationStatus.Success)
                {
                    _audioGraph.Dispose();
                    _audioGraph = null;
                    throw new Exception("Audio device node not created: " + outputResult.Status + ", " + audioDeviceInputNode.Status);
                }

                //Connect input to output
                inputNode.AddOutgoingConnection(_audioDeviceOutputNode);

                _audioGraph.Start();
            }
        }
        /// <summary>
        /// Call this method to stop capturing audio
        /// </summary>
        private void StopCaptureAudio()
        {
            // Does nothing when no graph exists, so cleanup can call it repeatedly.
            if (_audioGraph != null)
            {
                _audioGraph.Stop();
                _audioGraph.Dispose();
                _audioGraph = null;
            }
        }

        /// <summary>
        /// Stops audio first, then recording, then the camera, since recording is started against
        /// captureManager. Any error is shown to the user and swallowed, so callers always
        /// continue.
        /// </summary>
        private async Task CleanUpCameraAndAudio()
        {
            await CleanUpSemaphore.WaitAsync();
            try
            {
                StopCaptureAudio();
                await RecordVideoHelper.StopCaptureVideo();
                await CleanupCameraAsync();
            }
            catch (Exception ex)
            {
                HandleUIError(ex);
            }
            finally
            {
                CleanUpSemaphore.Release();
            }
        }

        /// <summary>
        /// Stops preview only while the camera is streaming, and detaches it from the preview
        /// element before disposal.
        /// </summary>
        private async Task CleanupCameraAsync()
        {
            if (captureManager != null)
            {
                if (captureManager.CameraStreamState == Windows.Media.Devices.CameraStreamState.Streaming)
                {
                    await captureManager.StopPreviewAsync();
                }
                capturePreview.Source = null;
                captureManager.Dispose();
                captureManager = null;
            }
        }
        /// <summary>
        /// Callers resume once the work has been started on the UI thread, not when camera and
        /// audio setup has finished; ordering between setups comes from the semaphore inside
        /// InitAndPreviewCore.
        /// </summary>
        private async Task InitAndPreview()
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
              {
                  InitAndPreviewCore();
              });
        }
        /// <summary>
        /// Reacts only to sound-level changes while MainPage is the frame's current page: muting
        /// releases camera and audio, and any other level triggers setup only if no camera was ever
        /// initialized.
        /// </summary>
        async void SystemMediaControls_PropertyChanged(Windows.Media.SystemMediaTransportControls sender, Windows.Media.SystemMediaTransportControlsPropertyChangedEventArgs args)
        {
            await Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, async () =>
            {
                if (args.Property == Windows.Media.SystemMediaTransportControlsProperty.SoundLevel && Frame.CurrentSourcePageType == typeof(MainPage))
                {
                    if (sender.SoundLevel == Windows.Media.SoundLevel.Muted)
                    {
                        await CleanUpCameraAndAudio();
                    }
                    else if (!_initialized)
                    {
                        await InitAndPreview();
                    }
                    System.Diagnostics.Debug.WriteLine("SystemMediaControls_PropertyChanged");
                }
            });
        }
        /// <summary>
        /// The suspend and resume handlers are attached here; EnteredBackground is attached
        /// separately in the constructor.
        /// </summary>
        void RegisterEventHandlers()
        {
            Application.Current.Suspending += App_Suspending;
            Application.Current.Resuming += App_Resuming;
            Application.Current.LeavingBackground += Current_LeavingBackground;
            Window.Current.Activated += Current_Activated;
            _systemMediaControls.PropertyChanged += SystemMediaControls_PropertyChanged;
        }

        private void capturePreview_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            ShowMenuAndDelayHiding();
        }

        Timer menuVisibleTimer = null;
        /// <summary>
        /// Each pointer move shows the menu and restarts a one-shot 2000 ms timer; moves at 0 ms
        /// and 1500 ms hide the menu at 3500 ms. The previous timer is disposed first so an older
        /// callback cannot hide the menu early.
        /// </summary>
        private void ShowMenuAndDelayHiding()
        {
            isMenuVisible = true;
            if (menuVisibleTimer != null)
            {
                menuVisibleTimer.Dispose();
                menuVisibleTimer = null;
            }
            Timer timer = null;
            menuVisibleTimer = timer = new Timer(new TimerCallback((obj) => {
                // This runs on a timer thread; the setter marshals the notification to the UI
                // thread. Only this timer is disposed: the field belongs to the UI thread, which
                // may have cleared or replaced it meanwhile.
                isMenuVisible = false;
                timer.Dispose();

            }), null, 2000, Timeout.Infinite);
        }

        private async void ButtonGoToWebsite_Click(object sender, RoutedEventArgs e)

        {
            try
            {
                await Windows.System.Launcher.LaunchUriAsync(Constants.WEBSITE);
            }
            catch (Exception ex)
            {
                HandleUIError(ex);
            }

        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            isSettingsOpen = !isSettingsOpen;
        }



        /// <summary>
        /// Overwrites the config file with the given model. The semaphore serializes writes when
        /// several sliders are released in quick succession; GetFileAsync requires the file that
        /// CheckVideoConfig creates when a camera first opens.
        /// </summary>
        private async Task SetVedioConfig(VideoConfigModel model)
        {
            await SetVedioConfigSemaphore.WaitAsync();
            try
            {
                StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
                StorageFile configFile = await storageFolder.GetFileAsync(Constants.configFileName);

                var serializer = JsonSerializer.Create();
                var configData = await configFile.OpenStreamForWriteAsync();
                // Truncates before writing: if the old JSON is 120 bytes and the new one 100, the
                // last 20 old bytes would otherwise remain and corrupt the file.
                configData.SetLength(0);
                using StreamWriter writer = new StreamWriter(configData);
                serializer.Serialize(writer, model);
            }
            finally
            {
                SetVedioConfigSemaphore.Release();
            }

        }
        private void capturePreview_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            fullscreenModeHelper.ToggleFullScreenMode();
        }
        private async void ScreenshotButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await CaptureScreenshot();
            }
            catch (Exception ex)
            {
                HandleUIError(ex);
            }
        }
        private async void RecordVideoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the current capture, which is null when no camera is open; any error goes
                // to the error dialog.
                await RecordVideoHelper.ToggleCaptureVideo(captureManager);
            }
            catch (Exception ex)
            {
                HandleUIError(ex);
            }
        }

        private async void CreditsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Windows.System.Launcher.LaunchUriAsync(Constants.WEBSITE_CREDITS);
            }
            catch (Exception ex)
            {
                HandleUIError(ex);
            }
        }

        /// <summary>
        /// Cancels any pending hide while the pointer is over the panel; the next move over the
        /// preview starts a new timer.
        /// </summary>
        private void StackPanel_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            if (menuVisibleTimer != null)
            {
                menuVisibleTimer.Dispose();
                menuVisibleTimer = null;
            }
        }
        private void MicrophoneButton_Click(object sender, RoutedEventArgs e)
        {
            RecordVideoHelper.isMicrophoneActive = !RecordVideoHelper.isMicrophoneActive;
        }

        /// <summary>
        /// Each of the four slider handlers writes the whole current model, not only the value of
        /// its own slider.
        /// </summary>
        async void HubSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            await SetVedioConfig(VideoConfig.Vcmodel);
        }
        async void BrightnessSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            await SetVedioConfig(VideoConfig.Vcmodel);
        }
        async void ContrastSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            await SetVedioConfig(VideoConfig.Vcmodel);
        }
        async void VolumeSlider_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            await SetVedioConfig(VideoConfig.Vcmodel);
        }
        /// <summary>
        /// Loads the video selection when the page appears; the device watcher may call InitVideo
        /// again afterwards.
        /// </summary>
        private async void page_Loaded(object sender, RoutedEventArgs e)
        {
            await RecordVideoHelper.InitVideo();
        }
        /// <summary>
        /// Assigns fixed default values to the four settings, then writes the resulting model to
        /// the config file.
        /// </summary>
        private async void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            VideoConfig.Volume = 100;
            VideoConfig.Hue = 130;
            VideoConfig.Brightness = 110;
            VideoConfig.Contrast = 148;
            await SetVedioConfig(VideoConfig.Vcmodel);
        }
    }
}
