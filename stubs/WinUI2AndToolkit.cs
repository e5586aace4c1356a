// Stand-in, compiled only by the check in tests/: the Windows build gets these namespaces from the
// NuGet packages Microsoft.UI.Xaml (WinUI 2) and Microsoft.Toolkit.Uwp.UI.Controls, which NuGet
// doesn't serve here. src/ imports the namespaces and calls nothing in them, except the metadata
// provider that DalbeTo_XamlTypeInfo.g.cs creates; this one knows no type and nothing here runs it.

namespace Microsoft.UI.Xaml.Controls
{
}

namespace Microsoft.UI.Xaml.Media
{
}

namespace Microsoft.Toolkit.Uwp.UI.Controls
{
}

namespace Microsoft.UI.Xaml.Markup
{
    public sealed class ReflectionXamlMetadataProvider
    {
        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return null;
        }

        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return null;
        }
    }
}
