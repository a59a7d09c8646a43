using System.Windows.Controls;

namespace GfxUI.CustomControls
{
    /// <summary>A titled slider; its DataContext is a GfxSliderControlViewModel.</summary>
    public partial class GfxSliderControl : UserControl
    {
        public GfxSliderControl()
        {
            InitializeComponent();
        }
    }
}
