/*
 * Finds audio and video capture devices through Windows device enumeration and picks among them by
 * matching text in device IDs and names. Video selection checks each device ID for the Constants
 * VID and PID fragments, while audio selection matches the display name, either preferring or
 * excluding "ShadowCast" or requiring "Microphone". isDeviceConnected builds on getVideoDevice, so
 * it is true only when a device carrying both fragments is present. Every method enumerates afresh
 * on each call, and nothing is cached between calls.
 */
using DalbeTo;
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace DalbeTo
{

    public class DeviceProfileHelper
    {
        /// <summary>
        /// Both fragments may appear anywhere in the ID and must match case exactly, because
        /// String.Contains compares ordinally; a null deviceId throws.
        /// </summary>
        public static bool isCorrectVideoDevice(String deviceId) => ((deviceId.Contains(Constants.VID)
                && deviceId.Contains (Constants.PID)));

        /**
         * There is no device filter that can only return the ones out capture card that is compatible
         * 
         * */
        public static async Task<List<DeviceInformation>> GetVideoProfileSupportedDevicesAsync()
        {
            DeviceInformationCollection collection = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            return collection?.ToList();
        }

        /**
         * 
         *  Working with any microphone
         *  
         * */
        public static async Task<List<DeviceInformation>> GetMicrophonesWithoutShadowCast()
        {
            DeviceInformationCollection collection = await DeviceInformation.FindAllAsync(DeviceClass.AudioCapture);
            // Keeps every audio input whose name lacks "ShadowCast", in enumeration order; the
            // list is empty if none remain.
            return collection.Where(device => !isShadowCastAudioMicrohone(device)).ToList();
        }

        public static async Task<String> GetMicrophoneAudioProfileSupportedDeviceIdAsync()
        {
            string deviceId = String.Empty;
            var collection = await DeviceInformation.FindAllAsync(DeviceClass.AudioCapture);
            foreach (var device in collection)
            {
                Debug.WriteLine(device.Properties);
                // The first name containing "Microphone" wins; with no match the empty string
                // comes back, not null as in GetAudioProfileSupportedDeviceIdAsync.
                if (device.Name.Contains("Microphone"))
                {
                    deviceId =   device.Id;
                    break;
                }
            }
            return deviceId;
        }



        private static bool isShadowCastAudioMicrohone(DeviceInformation device)
        {
            if (device != null && device.Name.Contains("ShadowCast") )
             {
                return true;
            }
            return false;
        }

        /**
         * Helper API to find the first audio input device.
         * 
         * 
         */
        public static async Task<String> GetAudioProfileSupportedDeviceIdAsync()
        {
            DeviceInformationCollection deviceInformationCollection = await DeviceInformation.FindAllAsync(DeviceClass.AudioCapture);
            // Null when there are no audio capture devices.
            string deviceId = deviceInformationCollection?.FirstOrDefault()?.Id;
            return deviceId;
        }

        public static async  Task<DeviceInformation>  getVideoDevice()
        {
           // For example, an ID holding both "VID_298F" and "PID_1996" matches, but one with only
           // the vendor fragment is skipped.
           string AqsFilter = DeviceInformation.GetAqsFilterFromDeviceClass(DeviceClass.VideoCapture);
            var devices = await DeviceInformation.FindAllAsync( AqsFilter);
            // Returns null when the adapter is not present, which isDeviceConnected relies on.
            return  devices?.FirstOrDefault(device => isCorrectVideoDevice(device.Id));
        }


        public static async Task<DeviceInformation> getAudioInputDevice()
        {
            string AqsFilter = DeviceInformation.GetAqsFilterFromDeviceClass(DeviceClass.AudioCapture);
            DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(AqsFilter);
            // A device whose name contains "ShadowCast" is preferred; otherwise the first audio
            // input is used.
            foreach (var device in devices)
                if (device.Name.Contains("ShadowCast"))
                {
                    return device;
                }
        
            return devices?.FirstOrDefault();
        }


        public static async Task<DeviceInformation> getAudioInputDeviceMicrophone()
        
        {
            string AqsFilter = DeviceInformation.GetAqsFilterFromDeviceClass(DeviceClass.AudioCapture);
            DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(AqsFilter);
            foreach (var device in devices)
                if (device.Name.Contains("Microphone"))
                {
                    return device;
                }
            // Callers must handle null when no name contains "Microphone".
            return null;
        }

        public static async Task<bool> isDeviceConnected()
        {
            var deviceInfo = await  getVideoDevice();
            // Only the adapter counts, not any other video capture device.
            return ( deviceInfo != null);
        }
    }
}
