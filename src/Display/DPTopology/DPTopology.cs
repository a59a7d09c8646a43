using System.Collections.ObjectModel;

namespace GfxUI.Display
{
    /// <summary>The DP topology model: the displays marked active in the viewer, in the order they are to be applied.</summary>
    public class DPTopology
    {
        public readonly ObservableCollection<CDisplayNode> activeDisplays = new ObservableCollection<CDisplayNode>();
    }

    /// <summary>A display in the DP topology tree; checking it (bDisplayActive) adds it to the active displays.</summary>
    public class CDisplayNode : CBridgeNode
    {
        public uint DisplayId { get; set; }

        public string DisplayName { get; set; }

        /// <summary>The display's number as shown (index is zero-based).</summary>
        public int Number
        {
            get { return index + 1; }
        }
    }
}
