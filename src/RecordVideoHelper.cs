/*
 * Records video from a caller-supplied MediaCapture into the Videos library. It can also record
 * the selected microphone to a separate MP3 through its own audio-only MediaCapture, and after
 * stopping it renders the two into one combined MP4. A DeviceWatcher on audio-capture devices
 * rebuilds the Microphones list on each add or remove, and stops the recording when the selected
 * microphone disappears while audio is being recorded. Changes are reported to the owner through
 * the MainPropertyChanged callback, marshalled onto the main view's dispatcher, while
 * SelectedVideo and CanSelectedVideo raise this class's own PropertyChanged event.
 * ToggleCaptureVideo starts or stops depending on whether a video recording is held, and
 * ChangeMicrophone must have initialized the microphone capture before a start for audio to be
 * recorded.
 */
using DalbeTo.Common;
using Microsoft.Toolkit.Uwp.UI.Controls;
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.UI.Core;
using System.ComponentModel;
using Windows.UI.Popups;
using System.Collections.ObjectModel;

namespace DalbeTo
{
    public class RecordVideoHelper:INotifyPropertyChanged
    {
        /// <summary>
        /// Receives a property name to tell the owner what changed; besides individual properties
        /// it is also called with "RecordVideoHelper" for the helper as a whole.
        /// </summary>
        private readonly Action<string> MainPropertyChanged;
        /// <summary>
        /// Audio-only capture for the selected microphone, rebuilt by ChangeMicrophone; null when
        /// no microphone is selected or when initialization threw.
        /// </summary>
        private MediaCapture captureManagerMicrophone;
        /// <summary>
        /// ToggleCaptureVideo treats a non-null value as a recording in progress and routes the
        /// next toggle to StopCaptureVideo.
        /// </summary>
        private LowLagMediaRecording _mediaRecording;
        private LowLagMediaRecording _mediaRecordingMicrophone;
        /// <summary>
        /// Files of the current recording; MergeRecordingWithMicrophoneRecording takes them and
        /// clears both fields.
        /// </summary>
        StorageFile videoFile;
        StorageFile microphoneFile;
        private readonly Func<Task> ChangeViewDevice;
        private DeviceInformation _selectedVideo;
        private bool _canSelectedVideo = true;
        public DeviceInformation SelectedVideo
        {
            get
            {
                return _selectedVideo;
            }
            set
            {
                // Null is ignored, so once a device is selected this property stays non-null.
                if (value == null)
                    return;
                // The owner's callback runs only when replacing an earlier selection, not on the
                // first assignment, even if the same device is assigned again; it is called before
                // the field changes and its task is not awaited.
                if (_selectedVideo != null)
                {
                    ChangeViewDevice();
                }
                _selectedVideo = value;
                OnPropertyChanged("SelectedVideo");
            }
        }
        public bool CanSelectedVideo
        {
            get
            {
                return _canSelectedVideo;
            }
            set
            {
                _canSelectedVideo = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("CanSelectedVideo"); 
            }
        }

        public RecordVideoHelper(Action<string> mainPropertyChanged, Func<Task> changeViewDevice)
        {
            MainPropertyChanged = mainPropertyChanged;
            ChangeViewDevice = changeViewDevice;
            // Created before the watcher starts, because the watcher's Added handler fills this
            // collection.
            Microphones = new ObservableCollection<Windows.Devices.Enumeration.DeviceInformation>();
            setupDeviceWatcher();
        }

        public ObservableCollection<Windows.Devices.Enumeration.DeviceInformation> Videos { get; set; } = new ObservableCollection<Windows.Devices.Enumeration.DeviceInformation>();

        /// <summary>
        /// Refills Videos and keeps the selected device while it is still listed, else selects the
        /// adapter, else the first device.
        /// </summary>
        public async Task InitVideo()
        {
            List<DeviceInformation> devices = await DeviceProfileHelper.GetVideoProfileSupportedDevicesAsync();
            var oldSelected = SelectedVideo;
            Videos.Clear();
            devices.ForEach(device => Videos.Add(device));
            // Example: with devices [X, Y] and a previous selection whose Id matches Y, the new Y
            // object is chosen; if the old Id is gone and neither device passes
            // isCorrectVideoDevice, X is chosen. Because an earlier selection existed, the setter
            // also calls the owner's device-change callback.
            SelectedVideo = devices.Find(device => oldSelected != null && device.Id == oldSelected.Id)
                ?? devices.Find(device => DeviceProfileHelper.isCorrectVideoDevice(device.Id))
                ?? devices.FirstOrDefault();
        }

        DeviceWatcher microphoneDeviceWatcher;
        public void setupDeviceWatcher()
        {
            // The AQS filter limits the watcher to audio capture devices.
            string aqsFilter = Windows.Devices.Enumeration.DeviceInformation.GetAqsFilterFromDeviceClass(Windows.Devices.Enumeration.DeviceClass.AudioCapture);
            microphoneDeviceWatcher = Windows.Devices.Enumeration.DeviceInformation.CreateWatcher(aqsFilter);
            microphoneDeviceWatcher.Added += MicrophoneDeviceWatcher_Added;
            microphoneDeviceWatcher.Removed += MicrophoneDeviceWatcher_Removed;
            microphoneDeviceWatcher.EnumerationCompleted += MicrophoneDeviceWatcher_EnumerationCompleted;
            // After Start the watcher raises Added for every microphone already present, so the
            // initial list is built by repeated SetupMicrophoneList calls, which
            // semaphoreMicrophoneList serializes.
            microphoneDeviceWatcher.Start();
        }

        private void MicrophoneDeviceWatcher_EnumerationCompleted(Windows.Devices.Enumeration.DeviceWatcher sender, object args)
        {
        }

        /// <summary>
        /// Additions and removals both rebuild the whole list instead of editing it, so the event
        /// arguments are not used.
        /// </summary>
        private async void MicrophoneDeviceWatcher_Removed(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformationUpdate args)
        {
            await SetupMicrophoneList();
        }

        private async void MicrophoneDeviceWatcher_Added(Windows.Devices.Enumeration.DeviceWatcher sender, Windows.Devices.Enumeration.DeviceInformation args)
        {
            await SetupMicrophoneList();
        }

        public ObservableCollection<Windows.Devices.Enumeration.DeviceInformation> Microphones { get; set; }
        bool _isRecording = false;
        public bool isRecording
        {
            get
            {
                return _isRecording;
            }
            set
            {
                _isRecording = value;
                // The value is stored at once but the notifications are raised on the UI thread;
                // RunAsync is not awaited, so they may arrive after the setter returns.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.High,
                    async () =>
                    {
                        MainPropertyChanged.Invoke("isRecording");
                        MainPropertyChanged.Invoke("RecordVideoHelper");

                        MainPropertyChanged.Invoke("isRecording");
                    });
            }
        }
        bool _isMicrophoneActive = false;
        public bool isMicrophoneActive
        {
            get
            {
                return _isMicrophoneActive;
            }
            set
            {
                // While recording, assignments are dropped with no error and no notification, so
                // the microphone cannot be switched on or off mid-recording.
                if (!isRecording)
                {
                    _isMicrophoneActive = value;
                    CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.High,
                        async () =>
                        {
                            MainPropertyChanged.Invoke("isMicrophoneActive");
                            MainPropertyChanged.Invoke("RecordVideoHelper");

                            MainPropertyChanged.Invoke("isMicrophoneActive");
                        });
                }
            }
        }

        Windows.Devices.Enumeration.DeviceInformation _SelectedMicrophone;
        public Windows.Devices.Enumeration.DeviceInformation SelectedMicrophone
        {
            get
            {
                return _SelectedMicrophone;
            }
            set
            {
                var oldVal = _SelectedMicrophone;
                _SelectedMicrophone = value;
                // This compares references, so a new DeviceInformation object for the same device
                // still counts as a change and raises notifications; the Id check below keeps that
                // from recreating the capture.
                if (oldVal != _SelectedMicrophone)
                {
                    CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.High,async ()=> {
                        MainPropertyChanged.Invoke("SelectedMicrophone");
                        MainPropertyChanged.Invoke("RecordVideoHelper");

                        // The capture is rebuilt when the Ids differ or when either side is null
                        // (first selection or clearing). Example: old Id "a" replaced by a new
                        // object with Id "a" only notifies.
                        if((oldVal != null && _SelectedMicrophone != null && oldVal.Id != _SelectedMicrophone.Id) || oldVal == null || _SelectedMicrophone == null)
                        {
                            try
                            {
                                // An initialization failure is only logged; ChangeMicrophone has
                                // already left the capture field null, so later recordings run
                                // without audio.
                                await ChangeMicrophone();
                            }
                            catch (Exception e)
                            {
                                Debug.WriteLine(e);
                            }
                        }

                    }
                    );

                }
            }
        }

        /// <summary>
        /// Disposes any existing capture first, so at most one audio capture is held; selecting
        /// null leaves none.
        /// </summary>
        public async Task ChangeMicrophone()
        {
            if (captureManagerMicrophone != null)
                captureManagerMicrophone.Dispose();
            captureManagerMicrophone = null;

            // With no selected microphone, no new capture is created. A capture that fails to
            // initialize is disposed and not kept, so recording goes on without the microphone.
            if (SelectedMicrophone != null)
            {
                captureManagerMicrophone = new MediaCapture();
                // Capture failures reported by this event are only logged.
                captureManagerMicrophone.Failed += CaptureManagerMicrophone_Failed;
                var settings = new MediaCaptureInitializationSettings
                {
                    AudioDeviceId = SelectedMicrophone.Id,
                    StreamingCaptureMode = StreamingCaptureMode.Audio
                };
                try
                {
                    await captureManagerMicrophone.InitializeAsync(settings);
                }
                catch
                {
                    captureManagerMicrophone.Dispose();
                    captureManagerMicrophone = null;
                    throw;
                }
            }
        }

        private void CaptureManagerMicrophone_Failed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs)
        {
            Debug.WriteLine("CaptureManagerMicrophone_Failed", errorEventArgs);
        }

        public async Task ToggleCaptureVideo(MediaCapture captureManager)
        {
            if (this._mediaRecording != null)
            {
                await StopCaptureVideo();
            }
            else
            {
                await StartCaptureVideo(captureManager);
            }

            // Set from the outcome: after a successful start isRecording is true, which disables
            // choosing another video device; after a stop it is false again.
            CanSelectedVideo = !isRecording;
        }

        public async Task StartCaptureVideo(MediaCapture captureManager)
        {
            // The video, the MP3 and the merged file all go to the Videos library's default save
            // folder.
            var myVideos = await StorageLibrary.GetLibraryAsync(KnownLibraryId.Videos);
            
            // A second start while recording skips the video part, so only a not-yet-running
            // microphone recording can begin.
            if(this._mediaRecording == null)
            {
                var videoFileName = "DalbeTo - " + FileHelper.GetFileTimestamp() + ".mp4";
                // GenerateUniqueName keeps two files that share a timestamp from colliding.
                this.videoFile = await myVideos.SaveFolder.CreateFileAsync(videoFileName, CreationCollisionOption.GenerateUniqueName);
                this._mediaRecording = await captureManager.PrepareLowLagRecordToStorageFileAsync(MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto), videoFile);
                await this._mediaRecording.StartAsync();
                // Removing before adding leaves a single subscription even when several recordings
                // run on the same capture.
                captureManager.RecordLimitationExceeded -= this.CaptureManager_RecordLimitationExceeded;
                captureManager.RecordLimitationExceeded += this.CaptureManager_RecordLimitationExceeded;
                this.isRecording = true;
            }

            // Audio is recorded only when the capture initialized, no microphone recording is
            // running and the microphone is enabled; reading isMicrophoneActive after isRecording
            // is true is fine, since only its setter is blocked.
            if (captureManagerMicrophone!=null && _mediaRecordingMicrophone == null && isMicrophoneActive)
            {
                var videoFileName = "DalbeTo - " + FileHelper.GetFileTimestamp() + ".mp3";
                microphoneFile = await myVideos.SaveFolder.CreateFileAsync(videoFileName, CreationCollisionOption.GenerateUniqueName);
                _mediaRecordingMicrophone = await captureManagerMicrophone.PrepareLowLagRecordToStorageFileAsync(MediaEncodingProfile.CreateMp3(AudioEncodingQuality.Auto), microphoneFile);
                await _mediaRecordingMicrophone.StartAsync();
                // Marks a merge as pending; the render's Completed handler resets it.
                isSevedVideo = true;
            }
        }

        
        /// <summary>
        /// Stops the video recording when the capture reports its limit. _mediaRecording stays set,
        /// so the next toggle still goes through StopCaptureVideo, which finishes the recording and
        /// starts the merge.
        /// </summary>
        private async void CaptureManager_RecordLimitationExceeded(MediaCapture sender)
        {
            await this._mediaRecording.StopAsync();

            NotifyPopup notifyPopup = new NotifyPopup("Record limitation exceeded.");
            notifyPopup.Show();
        }

        public bool isSevedVideo = false;

        public async Task MergeRecordingWithMicrophoneRecording()
        {
            // Both files are taken and the fields cleared first, so a recording started during the
            // render gets its own files.
            var recordedVideoFile = videoFile;
            var recordedMicrophoneFile = microphoneFile;
            videoFile = null;
            microphoneFile = null;

            // With no microphone file nothing is merged; StopCaptureVideo has already shown the
            // video-only message.
            if (recordedVideoFile != null && recordedMicrophoneFile != null)
            {
                var myVideos = await StorageLibrary.GetLibraryAsync(KnownLibraryId.Videos);

                var mediaComposition = new MediaComposition();
                var videoClip = await MediaClip.CreateFromFileAsync(recordedVideoFile);
                var videoFileName = "DalbeTo - " + FileHelper.GetFileTimestamp() + "_with_microphone.mp4";
                var destinationFile = await myVideos.SaveFolder.CreateFileAsync(videoFileName, CreationCollisionOption.GenerateUniqueName);

                // The microphone MP3 plays as a background audio track under the single video
                // clip, so the output holds both.
                var audioClip = await BackgroundAudioTrack.CreateFromFileAsync(recordedMicrophoneFile);
                mediaComposition.BackgroundAudioTracks.Add(audioClip);


                mediaComposition.Clips.Add(videoClip);


                // The render is not awaited: this method returns once rendering has started, and
                // the Completed handler reports the result. An await on this method therefore does
                // not wait for the file.
                var _savedTask = mediaComposition.RenderToFileAsync(destinationFile, MediaTrimmingPreference.Fast);
                _savedTask.Progress = new AsyncOperationProgressHandler<TranscodeFailureReason, double>(async (info, progress) => {
                    Debug.WriteLine(FileHelper.GetFileTimestamp() + String.Format("Saving file... Progress: {0:F0}%", progress));
                    var coreWindow = CoreApplication.MainView.CoreWindow;
                    if (coreWindow != null)
                    {
                        await coreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { });
                    }
                });
                // Completion may arrive off the UI thread, so the popup is built inside a
                // dispatcher call.
                _savedTask.Completed = new AsyncOperationWithProgressCompletedHandler<TranscodeFailureReason, double>(async (info, status) =>
                {
                    isSevedVideo = false;
                    var coreWindow = CoreApplication.MainView.CoreWindow;
                    if (coreWindow != null)
                    {
                        await coreWindow.Dispatcher.RunAsync(
                        CoreDispatcherPriority.Normal, () =>
                        {
                            try
                            {
                                // GetResults throws for a cancelled or faulted render, so it is read
                                // only once the render completed; success needs both a Completed
                                // status and a None failure reason.
                                var results = status == AsyncStatus.Completed ? info.GetResults() : TranscodeFailureReason.Unknown;
                                // Example: a cancelled render gives status Canceled, results
                                // becomes Unknown and the failure popup is shown.
                                if (results != TranscodeFailureReason.None || status != AsyncStatus.Completed)
                                {
                                    NotifyPopup notifyPopup = new NotifyPopup("Saving was unsuccessful");
                                    notifyPopup.Show();
                                }
                                else
                                {
                                    // The success message carries the path of the merged file, not
                                    // of the separate video.
                                    NotifyPopup notifyPopup = new NotifyPopup(TranslationHelper.GetString("VIDEO_COMPLETE", "Video recording completed") + "," + TranslationHelper.GetString("VIDEO_ADDRESS", "file address") + ":" + destinationFile.Path);
                                    notifyPopup.Show();
                                    Debug.WriteLine("Trimmed clip saved to file");
                                }
                            }
                            finally { }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Order: stop and finish the video, then the microphone recording, then report the state
        /// and merge.
        /// </summary>
        public async Task StopCaptureVideo()
        {
            try
            {
                if (this._mediaRecording != null)
                {
                    await this._mediaRecording.StopAsync();
                    await this._mediaRecording.FinishAsync();
                    // The completion message is shown here only for video-only recordings; with
                    // audio, the merge's Completed handler reports instead.
                    if(_mediaRecordingMicrophone==null)
                    {
                        string message = TranslationHelper.GetString("VIDEO_COMPLETE", "Video recording completed") + "," + TranslationHelper.GetString("VIDEO_ADDRESS", "file address") + ":" + videoFile.Path;

                        NotifyPopup notification = new NotifyPopup(message);
                        notification.Show();
                    }

                }

            }
            catch (Exception e)
            {
                // Errors are logged and the field is cleared anyway, so the next toggle starts a
                // fresh recording.
                Debug.WriteLine(e);
            }
            this._mediaRecording = null;

            // The microphone recording is stopped and finished after the video. Both fields are
            // null before the merge starts.
            if (_mediaRecordingMicrophone!=null)
            {
                try
                {
                    await this._mediaRecordingMicrophone.StopAsync();
                    await this._mediaRecordingMicrophone.FinishAsync();
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                }
                this._mediaRecordingMicrophone = null;
            }

            // The setter notifies through the dispatcher; the explicit calls below also notify at
            // once on the calling thread.
            this.isRecording = false;
            MainPropertyChanged.Invoke("isRecording");
            MainPropertyChanged.Invoke("RecordVideoHelper");
            // Returns once the render has begun, so the debug line below can print before the
            // merged file exists.
            await MergeRecordingWithMicrophoneRecording();

            Debug.WriteLine("Video recording completed");
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so list rebuilds are serialized across all instances, not per helper.
        /// </summary>
        private static SemaphoreSlim semaphoreMicrophoneList = new SemaphoreSlim(1, 1);
        void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public static bool SelectedVideoState { get; set; } = true;

        private async Task SetupMicrophoneList()
        {
            // The rebuild runs on the UI thread. RunAsync returns at the lambda's first await, so
            // the semaphore is what keeps overlapping watcher events from interleaving Clear and
            // Add.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                        CoreDispatcherPriority.High, async() => {
                await semaphoreMicrophoneList.WaitAsync();
                try
                {
                    // Kept before the list is cleared and refilled, so the selection can be
                    // matched by Id afterwards.
                    var oldSeleced = this.SelectedMicrophone;
                    Microphones.Clear();

                    List<DeviceInformation> devices = await DeviceProfileHelper.GetMicrophonesWithoutShadowCast();


                    devices.ForEach(device =>
                    {
                        Microphones.Add(device);
                    });

                    if (oldSeleced != null)
                    {

                        var oldSelecedNew = devices.Find((device) => oldSeleced.Id == device.Id);

                        // The same device as a new object is reassigned so the selection refers to
                        // an item in the new list; the setter sees an equal Id and does not
                        // rebuild the capture.
                        if (oldSelecedNew != null && oldSelecedNew != oldSeleced)
                        {
                            this.SelectedMicrophone = oldSelecedNew;
                        }
                        else if(oldSelecedNew == null)
                        {
                            // When the selected device has gone, recording is stopped and the
                            // first remaining microphone chosen only if audio was being recorded;
                            // otherwise the old selection is kept.
                            if(isRecording == true && isMicrophoneActive == true)
                            {
                                await StopCaptureVideo();
                                if (Microphones.Count > 0)
                                {
                                    this.SelectedMicrophone = Microphones.First();
                                }

                            }
                        }
                    }
                    else if( Microphones.Count > 0)
                    {
                        // With no earlier selection the first microphone is picked, and the setter
                        // then initializes its capture.
                        this.SelectedMicrophone = Microphones.First();
                    }
                }
                finally
                {
                    semaphoreMicrophoneList.Release();
                }
            });
        }
    }

}
