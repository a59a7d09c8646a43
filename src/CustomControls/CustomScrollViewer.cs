using System.Windows.Controls;

namespace GfxUI.CustomControls
{
    /// <summary>A scroll viewer whose vertical bar shows only when the content overflows; text inside wraps to its width.</summary>
    public class CustomScrollViewer : ScrollViewer
    {
        public CustomScrollViewer()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
