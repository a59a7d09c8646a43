// Part of a small replacement of the outside UI framework: shared enums, delegate, view models and helpers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MetroIntelGenericUIFramework.Common
{
    /// <summary>
    /// Declares the message box enums, a selection callback delegate, two view models and two
    /// control helpers. CommonViewModel raises PropertyChanged for Items on every set, and for
    /// CurrentSelectedIndex only when the value changes; Select maps an item's text to its index,
    /// giving -1 when the text is absent.
    /// </summary>
    public enum GfxMessageBoxResult { None, Yes, No, Cancel }

    public enum GfxMessageBoxImage { None, Warning, Question, Exclamation_Triangle, Error, Information }

    public enum GfxMessageBoxButton { OK, YesNo }
}

namespace MetroIntelGenericUIFramework.Common.Utils
{
    public delegate void MouseDownDelegate(string selection);
}

namespace MetroIntelGenericUIFramework.ViewModels
{
    /// <summary>Items and selected index of a combo-box-like control (bind ItemsSource to Items, SelectedIndex to CurrentSelectedIndex).</summary>
    public class CommonViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<string> items = new ObservableCollection<string>();
        private int currentSelectedIndex = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> Items
        {
            get { return items; }
            set { items = value; OnPropertyChanged("Items"); }
        }

        public int CurrentSelectedIndex
        {
            get { return currentSelectedIndex; }
            set
            {
                if (currentSelectedIndex != value)
                {
                    currentSelectedIndex = value;
                    OnPropertyChanged("CurrentSelectedIndex");
                }
            }
        }

        public List<ushort> RRValue { get; set; } = new List<ushort>();

        public List<bool> InterlacedFlag { get; set; } = new List<bool>();

        /// <summary>Selects the item by its text; -1 when the text is not in Items.</summary>
        public void Select(string item)
        {
            CurrentSelectedIndex = items == null ? -1 : items.IndexOf(item);
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class IntelLabelControlViewModel
    {
        public IntelLabelControlViewModel(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}

namespace MetroIntelGenericUIFramework.CustomControls
{
    public class IntelSlider : Slider
    {
    }

    public static class ToolTipManager
    {
        public static void SetToolTip(DependencyObject element, string text)
        {
            ToolTipService.SetToolTip(element, text);
        }
    }
}
