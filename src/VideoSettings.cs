/*
 * Manages the camera preview's picture settings and its format choices. VideoConfig keeps volume,
 * hue, brightness and contrast in a VideoConfigModel, which it reads from a JSON file in local app
 * data or writes there if the file is missing. It forwards each change as a scaled value and a
 * name to a callback given at construction. VideoEncodingHelper lists the NV12 preview formats a
 * MediaCapture offers, derives the distinct resolutions and whole-number framerates, and maps the
 * chosen pair back to encoding properties; FetchAndSetResolutions must run before
 * GetVideoEncodingPropertiesBySet. VideoModeItem pairs each VideoMode with a localized label.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.ApplicationModel.Resources;
using Windows.UI.Core;
using Windows.ApplicationModel.Core;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;
using Newtonsoft.Json;

namespace DalbeTo
{
    /// <summary>
    /// When the calling thread has a CoreWindow, the string comes from the current view's resource
    /// loader and defaultString is ignored; the default is returned only on threads without a
    /// CoreWindow.
    /// </summary>
    internal class TranslationHelper
    {
        public static string GetString(string key, string defaultString)
        {
            if (CoreWindow.GetForCurrentThread() != null)
            {
                var resourceLoader = ResourceLoader.GetForCurrentView();
                return resourceLoader.GetString(key);
            }
            else return defaultString;
        }
    }
    /// <summary>
    /// These defaults are what a new config file is written with when none exists.
    /// </summary>
    public class VideoConfigModel
    {
        public int Volume { get; set; } = 100;
        public double Hue { get; set; } = 130;
        public double Brightness { get; set; } = 110;
        public double Contrast { get; set; } = 148;
    }
    public class VideoConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// It receives a value and a name for each change; the names sent are "Volume", "hue",
        /// "brightness" and "contrast".
        /// </summary>
        private readonly Action<double, string> ChangeVideoConfig;

        public int Volume
        {
            get => Vcmodel.Volume;
            set
            {
                Vcmodel.Volume = value;
                // Volume is sent as a fraction, so 100 becomes 1.0 and 50 becomes 0.5.
                ChangeVideoConfig(value / 100.0, "Volume");
                OnPropertyChanged();
            }
        }
        public double Hue
        {
            get => Vcmodel.Hue;
            set
            {
                Vcmodel.Hue = value;
                // The callback and notification are queued on the main view's dispatcher and not
                // awaited, so the setter returns first. The lambda reads Vcmodel.Hue when it runs,
                // so quick successive sets forward the latest value. Hue is sent relative to 128,
                // so the default 130 goes out as 2.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                new DispatchedHandler(() =>
                {
                    ChangeVideoConfig(Vcmodel.Hue - 128, "hue");
                    OnPropertyChanged();
                }));
            }
        }
        public double Brightness
        {
            get => Vcmodel.Brightness;
            set
            {
                Vcmodel.Brightness = value;
                // Brightness is offset by 128 in the same way as Hue, so the default 110 goes out
                // as -18.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
        new DispatchedHandler(() =>
        {
            ChangeVideoConfig(Vcmodel.Brightness - 128, "brightness");
            OnPropertyChanged();
        }));
            }
        }
        public double Contrast
        {
            get => Vcmodel.Contrast;
            set
            {
                Vcmodel.Contrast = value;
                // Unlike hue and brightness, contrast is forwarded unshifted and synchronously on
                // the calling thread.
                ChangeVideoConfig(Vcmodel.Contrast, "contrast");
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// This model backs all four properties and is replaced as a whole when the file is read.
        /// </summary>
        public VideoConfigModel Vcmodel { get; set; } = new VideoConfigModel();
        public VideoConfig(Action<double, string> changeVideoConfig)
        {
            ChangeVideoConfig = changeVideoConfig;
            InitVedioConfig();
        }
        /// <summary>
        /// It runs from the constructor and blocks on every storage call with .Result, so building
        /// a VideoConfig waits for file IO to finish.
        /// </summary>
        private void InitVedioConfig()
        {
            var storageFolder = ApplicationData.Current.LocalFolder;
            var fileOrFolder = storageFolder.TryGetItemAsync(Constants.configFileName).AsTask().Result;
            if (fileOrFolder != null)
            {
                var sampleFile = storageFolder.GetFileAsync(Constants.configFileName).AsTask().Result;
                var buffer = FileIO.ReadBufferAsync(sampleFile).AsTask().Result;
                using (DataReader dataReader = DataReader.FromBuffer(buffer))
                {
                    var configStr = dataReader.ReadString(buffer.Length);
                    // If the second-to-last character is '}', the final character is dropped, and
                    // this check repeats once, so at most two characters go. For example, text
                    // ending '}}}' ends in a single '}' afterwards. The text must have at least
                    // two characters for Substring here.
                    var lastChar = configStr.Substring(configStr.Length - 2, 1);
                    if (lastChar == "}")
                    {
                        configStr = configStr.Substring(0, configStr.Length - 1);
                        var lastChar1 = configStr.Substring(configStr.Length - 2, 1);
                        if (lastChar1 == "}")
                        {
                            configStr = configStr.Substring(0, configStr.Length - 1);
                        }
                    }
                    Vcmodel = JsonConvert.DeserializeObject<VideoConfigModel>(configStr);
                    // Assigning through the setters pushes the loaded hue, contrast and brightness
                    // to the callback; Volume is only stored in the model.
                    Hue = Vcmodel.Hue;
                    Contrast = Vcmodel.Contrast;
                    Brightness = Vcmodel.Brightness;
                }
            }
            else
            {
                // When there is no file yet, a default model is serialized to a new file; Vcmodel
                // keeps its initial defaults and the callback is not invoked.
                var newFile = storageFolder.CreateFileAsync(Constants.configFileName, CreationCollisionOption.ReplaceExisting).AsTask().Result;
                Debug.WriteLine(newFile.Path);
                var serializer = JsonSerializer.Create();
                using (var jsonWriter = new StreamWriter(newFile.OpenStreamForWriteAsync().Result))
                {
                    VideoConfigModel model = new VideoConfigModel();
                    serializer.Serialize(jsonWriter, model);
                }
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
    public class VideoEncodingHelper : INotifyPropertyChanged
    {
        /// <summary>
        /// Each default is chosen when the device lists it; otherwise the first listed entry is
        /// used.
        /// </summary>
        private static Resolution RESOLUTION_DEFAULT = new Resolution(1920, 1080);
        private static Framerate FRAMERATE_DEFAULT = new Framerate(30);
        public Resolution Resolution { get => _resolution; }
        public Framerate Framerate
        {
            get => _framerate;
            set
            {
                _framerate = value;


                // FetchAndSetResolutions clears IsFramerateChange for its own assignment; it is set
                // back to true after the check, so any other change restarts the preview.
                if (IsFramerateChange)
                    ChangeViewMode();
                OnPropertyChanged();

                IsFramerateChange = true;
            }
        }

        private Resolution _resolution;
        private Framerate _framerate;

        private bool IsFramerateChange { get; set; } = true;

        /// <summary>
        /// The framerate setter calls this and does not await the returned Task.
        /// </summary>
        private readonly Func<Task> ChangeViewMode;

        public VideoEncodingHelper(Func<Task> changeViewMode)
        {
            ChangeViewMode = changeViewMode;
            Resolutions = new ObservableCollection<Resolution>();
            Framerates = new ObservableCollection<Framerate>();
        }
        private List<VideoEncodingProperties> encodingProperties;

        /// <summary>
        /// Reads the device's NV12 preview formats and selects the default resolution and
        /// framerate where offered, else the first; called before the preview starts.
        /// </summary>
        public void FetchAndSetResolutions(MediaCapture mediaCapture)
        {
            // The resolution list is rebuilt from scratch, and the HashSet step merges formats
            // that differ only in framerate.
            encodingProperties = GetSupportedVideoEncodingProperties(mediaCapture);
            Resolutions.Clear();
            foreach (var resolution in GetSupportedResolutions(encodingProperties))
            {
                Resolutions.Add(resolution);
            }
            // If the device offers no NV12 format, both lists stay empty and both Resolution and
            // Framerate become null.
            _resolution = Resolutions.Contains(RESOLUTION_DEFAULT) ? RESOLUTION_DEFAULT : Resolutions.FirstOrDefault();
            Framerates.Clear();
            foreach (var framerate in GetSupportedFramerates(encodingProperties, _resolution))
            {
                Framerates.Add(framerate);
            }
            // The preview isn't running yet, so this assignment must not restart it.
            IsFramerateChange = false;
            Framerate = Framerates.Contains(FRAMERATE_DEFAULT) ? FRAMERATE_DEFAULT : Framerates.FirstOrDefault();
            // Resolution has no setter, so its change is announced here; the Framerate setter has
            // already announced its own.
            OnPropertyChanged("Resolution");
        }

        /// <summary>
        /// 可用的解析度列表
        /// </summary>
        public ObservableCollection<Resolution> Resolutions { get; set; }

        /// <summary>
        /// 可用的帧率列表
        /// </summary>
        public ObservableCollection<Framerate> Framerates { get; set; }

        /// <summary>
        /// 通过媒体流属性获得视频编码
        /// </summary>
        public VideoEncodingProperties GetVideoEncodingPropertiesBySet(MediaCapture mediaCapture)
        {
            return GetVideoEncodingPropertiesByResolutionAndFramerate(mediaCapture, Resolution, Framerate);
        }

        public static HashSet<Resolution> GetSupportedResolutions(List<VideoEncodingProperties> videoEncodingProperties)
        {
            return videoEncodingProperties.Aggregate(new HashSet<Resolution>(), (acc, x) =>
            {
                acc.Add(new Resolution(x.Width, x.Height));
                return acc;
            });

        }

        public static HashSet<Framerate> GetSupportedFramerates(List<VideoEncodingProperties> videoEncodingProperties, Resolution resolution)
        {
            return videoEncodingProperties.Aggregate(new HashSet<Framerate>(), (acc, x) =>
            {
                if (x.Width == resolution.Width && x.Height == resolution.Height)
                {
                    // The rate is in whole frames per second, so 30000/1001 is recorded as 29.
                    acc.Add(new Framerate(x.FrameRate.Numerator / x.FrameRate.Denominator));
                }
                return acc;
            });
        }

        public static List<VideoEncodingProperties> GetSupportedVideoEncodingProperties(MediaCapture mediaCapture)
        {
            var properties = GetVideoEncodingProperties(mediaCapture);
            var encodings = properties
                .Where(encoding => encoding.Subtype == "NV12")
                .Select(x => x as VideoEncodingProperties)
                .ToList();
            return encodings;
        }

        public static IReadOnlyList<IMediaEncodingProperties> GetVideoEncodingProperties(MediaCapture mediaCapture)
        {
            return mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview);
        }
        public static VideoEncodingProperties GetVideoEncodingPropertiesByResolutionAndFramerate
        (MediaCapture mediaCapture, Resolution resolution, Framerate framerate)
        {
            var encodings = GetSupportedVideoEncodingProperties(mediaCapture);
            // Rates are compared after the same integer division used to build the framerate list,
            // so every listed rate finds a format. Find returns the first match, or null if none
            // match.
            return encodings.Find(x => x.Width == resolution.Width && 
            x.Height == resolution.Height    
            && x.FrameRate.Numerator / x.FrameRate.Denominator == framerate.Rate
           );
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
    public class Resolution
    {
        public uint Width { get; }
        public uint Height { get; }

        public override string ToString()
        {
            return $"{Width}x{Height}";
        }

        /// <summary>
        /// Value equality makes HashSet merge equal sizes and lets Contains find
        /// RESOLUTION_DEFAULT. GetHashCode combines the same two fields, so equal objects hash
        /// alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var resolution = obj as Resolution;
            return resolution != null &&
                   Width == resolution.Width &&
                   Height == resolution.Height;
        }

        public override int GetHashCode()
        {
            var hashCode = 859600377;
            hashCode = hashCode * -1521134295 + Width.GetHashCode();
            hashCode = hashCode * -1521134295 + Height.GetHashCode();
            return hashCode;
        }

        public Resolution(uint width, uint height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Framerates compare by Rate alone, so FRAMERATE_DEFAULT matches any listed rate of 30.
    /// </summary>
    public class Framerate
    {
        public uint Rate { get; }
        public Framerate(uint rate)
        {
            Rate = rate;
        }

        public override bool Equals(object obj)
        {
            var framerate = obj as Framerate;
            return framerate != null &&
                   Rate == framerate.Rate;
        }

        public override int GetHashCode()
        {
            return 439619743 + Rate.GetHashCode();
        }
    }

    public class VideoModeItem
    {
        public VideoMode Id { get; private set; }
        public string Description { get; private set; }
        private VideoModeItem(VideoMode id, string description)
        {
            Id = id;
            Description = description;
        }

        /// <summary>
        /// Each read builds a new item with the label looked up at that moment; Equals is not
        /// overridden, so two reads are separate objects.
        /// </summary>
        public static VideoModeItem Performance
        {
            get { return new VideoModeItem(VideoMode.FAVOR_PERFORMANCE, TranslationHelper.GetString("FAVOR_PERFORMANCE", "Favor Performance")); }
        }

        public static VideoModeItem Resolution
        {
            get { return new VideoModeItem(VideoMode.FAVOR_RESOLUTION, TranslationHelper.GetString("FAVOR_RESOLUTION", "Favor Resolution")); }
        }
    }

    public delegate void Notify();
}
