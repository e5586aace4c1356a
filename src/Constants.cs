/*
 * Holds the vendor and product ID fragments, config file name and web addresses the app reads; VID
 * and PID are the substrings matched against device IDs when picking the video device.
 */
using System;

namespace DalbeTo
{
    internal class Constants
    {
        public static string VID = "VID_298F";

        public static string PID = "PID_1996";

        public static readonly string configFileName = "vedioconfig.json";

         public string VideoDeviceId = "VendorID_10639 ProductID_6550";
        public string AudioDeviceId = "298F:1996";
        public static Uri WEBSITE =new Uri( "https://maker.example");
        public static Uri WEBSITE_CREDITS = new Uri("https://app.maker.example/credits");

        public static string VID2PRO = "VID_32ED";
        public static string PID2PRO = "PID_3205";

    }
}
