using System.Collections.ObjectModel;
using System.Windows.Controls;
using MetroIntelGenericUIFramework.Common.Utils;
using MetroIntelGenericUIFramework.UserControls;

namespace GfxUI.Display
{
    /// <summary>The op modes as one row of radio buttons; a choice (by the user or Select) calls the callback.</summary>
    public class OpModeListControl : UserControl
    {
        private readonly HorizontalListControl list = new HorizontalListControl();

        public OpModeListControl()
        {
            Content = list;
        }

        /// <summary>Rebuilds the list, keeping the current choice when it is still offered.</summary>
        public void Init(ObservableCollection<string> modes, MouseDownDelegate chosen)
        {
            list.Init(null, modes, modes.Count, list.CurrentSelected(), chosen);
        }

        public void Select(string mode)
        {
            list.Select(mode);
        }

        public string CurrentSelected()
        {
            return list.CurrentSelected();
        }
    }
}
