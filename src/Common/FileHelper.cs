using System;
using System.Globalization;

namespace DalbeTo.Common
{
    public class FileHelper
    {
        /// <summary>
        /// The local date and time to the second, for the names of screenshots and recordings; it
        /// holds only characters that a file name may hold.
        /// </summary>
        public static string GetFileTimestamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
        }
    }
}
