/*
 * Wraps a HorizontalListControl and keeps the title, items and callback it was built with, so
 * SetMaxItems can rebuild it with a new row width while keeping the current choice.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MetroIntelGenericUIFramework.Common.Utils;
using MetroIntelGenericUIFramework.UserControls;

namespace GfxUI.Display
{
    /// <summary>The titled list of scaling options, laid out maxItems to a row.</summary>
    public class ScalingListControl : UserControl
    {
        private readonly HorizontalListControl list = new HorizontalListControl();
        private string title;
        private ObservableCollection<string> items;
        private MouseDownDelegate callback;
        /// <summary>
        /// Stays 1 until SetMaxItems, so a list built by Init alone shows one item per row.
        /// </summary>
        private int maxItems = 1;

        public ScalingListControl()
        {
            Content = list;
        }

        public void Init(string title, ObservableCollection<string> items, string selected, MouseDownDelegate callback)
        {
            this.title = title;
            this.items = items;
            this.callback = callback;
            list.Init(title, items, maxItems, selected, callback);
        }

        public void SetMaxItems(int count)
        {
            maxItems = count;
            // Rebuilds with the stored arguments; before Init these are a null title, items and
            // callback.
            list.Init(title, items, maxItems, list.CurrentSelected(), callback);
        }

        public void Select(string item)
        {
            list.Select(item);
        }

        /// <summary>The checked item, or null when none is checked.</summary>
        public string CurrentSelected()
        {
            string selected = list.CurrentSelected();
            // An empty selection becomes null, so callers test a single value for none.
            return string.IsNullOrEmpty(selected) ? null : selected;
        }
    }
}
