using Windows.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace DalbeTo
{
    /// <summary>
    /// These are the two modes offered as Performance and Resolution items, with translated labels.
    /// </summary>
    public enum VideoMode { FAVOR_PERFORMANCE, FAVOR_RESOLUTION };

    public static class Program
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks", " 10.0.19041.1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        static void Main(string[] args)
        {
            // The lambda runs once when the app starts and creates the only App instance.
            global::Windows.UI.Xaml.Application.Start((p) => new App());
        }
    }
}
