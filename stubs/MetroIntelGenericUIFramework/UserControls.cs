// Part of a small replacement of the outside UI framework: the list, menu, header, label and app bar controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using MetroIntelGenericUIFramework.Common.Utils;

namespace MetroIntelGenericUIFramework.UserControls
{
    /// <summary>
    /// Every selection control here is built on RadioListControl, which keeps parallel lists of
    /// radio buttons and item texts plus the current index. Build replaces the items panel, Check
    /// sets IsChecked from the index, and Choose calls the callback and restores the previous index
    /// when the callback answers false. The callbacks of HorizontalListControl and TabControl
    /// always accept, while MenuListControl and HeaderGridControl pass on the answer of the
    /// caller's function. AppBarButton picks its image by state (disabled, pressed, hover, rest),
    /// clamped to the list's length, and AppBarControl adds each button at most once.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>Widths in pixels of the side menu list.</summary>
        public enum MenuListControlWidth
        {
            VeryNarrow = 150,
            Medium = 250
        }
    }

    /// <summary>
    /// Base of the selection controls: a title and one RadioButton per item. A choice (user click or
    /// Select) checks the item and calls the callback; a callback that answers false puts the previous
    /// selection back.
    /// </summary>
    public abstract class RadioListControl : UserControl
    {
        protected readonly StackPanel root = new StackPanel();
        protected readonly TextBlock titleBlock = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
        protected Panel itemsPanel;
        protected readonly List<RadioButton> radios = new List<RadioButton>();
        private readonly List<string> texts = new List<string>();
        private Func<int, bool> chosen;
        private int current = -1;

        protected RadioListControl()
        {
            root.Children.Add(titleBlock);
            Content = root;
        }

        protected Style ToggleStyle
        {
            get { return TryFindResource(ToolBar.RadioButtonStyleKey) as Style; }
        }

        protected void Build(Panel panel, string title, IEnumerable<string> items, int selected, Func<int, bool> onChosen, Style style)
        {
            if (itemsPanel != null)
            {
                root.Children.Remove(itemsPanel);
            }
            itemsPanel = panel;
            root.Children.Add(panel);
            titleBlock.Text = title;
            titleBlock.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
            radios.Clear();
            texts.Clear();
            chosen = onChosen;
            if (items != null)
            {
                foreach (string item in items)
                {
                    RadioButton radio = new RadioButton { Content = item, Margin = new Thickness(0, 0, 8, 4), HorizontalContentAlignment = HorizontalAlignment.Left };
                    if (style != null)
                    {
                        radio.Style = style;
                    }
                    radio.Click += OnRadioClick;
                    radios.Add(radio);
                    texts.Add(item);
                    panel.Children.Add(radio);
                }
            }
            Check(selected);
        }

        protected int IndexOf(string item)
        {
            return texts.IndexOf(item);
        }

        /// <summary>Checks the item at index and tells the callback; false when refused or out of range.</summary>
        protected bool Choose(int index)
        {
            if (index < 0 || index >= radios.Count)
            {
                return false;
            }
            int previous = current;
            Check(index);
            if (chosen == null || chosen(index))
            {
                return true;
            }
            Check(previous);
            return false;
        }

        protected string TextAt(int index)
        {
            return texts[index];
        }

        public string CurrentSelected()
        {
            return current < 0 ? string.Empty : texts[current];
        }

        private void Check(int index)
        {
            current = index >= 0 && index < radios.Count ? index : -1;
            for (int i = 0; i < radios.Count; i++)
            {
                radios[i].IsChecked = i == current;
            }
        }

        private void OnRadioClick(object sender, RoutedEventArgs e)
        {
            int index = radios.IndexOf((RadioButton)sender);
            if (index != current)
            {
                Choose(index);
            }
        }
    }

    /// <summary>A titled row of radio buttons, maxItems to a row.</summary>
    public class HorizontalListControl : RadioListControl
    {
        public ObservableCollection<string> Items { get; set; }

        public void Init(string title, ObservableCollection<string> items, int maxItems, string selected, MouseDownDelegate callback, string style = null)
        {
            Items = items;
            UniformGrid grid = new UniformGrid { Columns = Math.Max(1, maxItems), HorizontalAlignment = HorizontalAlignment.Left };
            Build(grid, title, items, items == null ? -1 : items.IndexOf(selected), Notifier(callback), null);
        }

        public void Select(string item)
        {
            Choose(IndexOf(item));
        }

        /// <summary>Sub-tab look: no title, all items in one row of toggle buttons.</summary>
        public void MakeItSubTabOptions()
        {
            titleBlock.Visibility = Visibility.Collapsed;
            ((UniformGrid)itemsPanel).Columns = Math.Max(1, radios.Count);
            Style toggle = ToggleStyle;
            foreach (RadioButton radio in radios)
            {
                radio.Margin = new Thickness(0);
                if (toggle != null)
                {
                    radio.Style = toggle;
                }
            }
        }

        /// <summary>Stretches the row to the control's width, so every item gets an equal column.</summary>
        public void ResizeToColumnWidth()
        {
            itemsPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        private Func<int, bool> Notifier(MouseDownDelegate callback)
        {
            return index =>
            {
                if (callback != null)
                {
                    callback(TextAt(index));
                }
                return true;
            };
        }
    }

    /// <summary>One row of tab buttons.</summary>
    public class TabControl : RadioListControl
    {
        public void Init(int count, ObservableCollection<string> items, string selected, MouseDownDelegate callback)
        {
            UniformGrid grid = new UniformGrid { Rows = 1, Columns = Math.Max(1, count), HorizontalAlignment = HorizontalAlignment.Left };
            Build(grid, null, items, items == null ? -1 : items.IndexOf(selected), index =>
            {
                if (callback != null)
                {
                    callback(TextAt(index));
                }
                return true;
            }, ToggleStyle);
        }
    }

    /// <summary>The side menu: a vertical list of toggle buttons of a given width.</summary>
    public class MenuListControl : RadioListControl
    {
        public void Init(ObservableCollection<string> items, string selected, Func<string, bool> selectionChanged, int width)
        {
            Width = width;
            Build(new StackPanel(), null, items, items == null ? -1 : items.IndexOf(selected), index => selectionChanged == null || selectionChanged(TextAt(index)), ToggleStyle);
            foreach (RadioButton radio in radios)
            {
                radio.Margin = new Thickness(0, 0, 0, 2);
            }
        }

        public bool Select(string item)
        {
            return Choose(IndexOf(item));
        }
    }

    /// <summary>The page header: the page title, then a titled horizontal menu.</summary>
    public class HeaderGridControl : RadioListControl
    {
        private readonly TextBlock pageTitle = new TextBlock { FontSize = 20, Margin = new Thickness(0, 0, 0, 6) };

        public HeaderGridControl()
        {
            root.Children.Insert(0, pageTitle);
        }

        public string PageTitle
        {
            get { return pageTitle.Text; }
            set { pageTitle.Text = value; }
        }

        public void AddMenu(ObservableCollection<string> menu, string title, Func<int, bool> selectionChanged, int selectedIndex = 0)
        {
            Build(new StackPanel { Orientation = Orientation.Horizontal }, title, menu, selectedIndex, index => selectionChanged == null || selectionChanged(index), ToggleStyle);
        }
    }

    /// <summary>Shows the Text of the IntelLabelControlViewModel in its DataContext.</summary>
    public class IntelLabelControl : UserControl
    {
        public IntelLabelControl()
        {
            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            Content = text;
        }
    }

    /// <summary>An app bar button; its Tag is its caption. Image buttons show rest/hover/pressed/disabled images.</summary>
    public class AppBarButton : Button
    {
        public enum AppBarButtonType { OK, Cancel, Refresh, Other, Delete }

        private static readonly string[] Glyphs = { "\u2714 ", "\u2716 ", "\u21BB ", "", "\u2212 " };
        private readonly ObservableCollection<ImageSource> images;
        private readonly Image image;

        public AppBarButton(string text, AppBarButtonType type)
        {
            Tag = text;
            Content = Glyphs[(int)type] + text;
            Margin = new Thickness(4);
            Padding = new Thickness(8, 2, 8, 2);
        }

        public AppBarButton(string text, ObservableCollection<ImageSource> images)
        {
            Tag = text;
            ToolTip = text;
            Margin = new Thickness(4);
            this.images = images;
            image = new Image { Width = 24, Height = 24 };
            StackPanel panel = new StackPanel();
            panel.Children.Add(image);
            panel.Children.Add(new TextBlock { Text = text, HorizontalAlignment = HorizontalAlignment.Center });
            Content = panel;
            ShowImage();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty || e.Property == IsPressedProperty || e.Property == IsEnabledProperty)
            {
                ShowImage();
            }
        }

        private void ShowImage()
        {
            if (image == null || images == null || images.Count == 0)
            {
                return;
            }
            int state = !IsEnabled ? 3 : IsPressed ? 2 : IsMouseOver ? 1 : 0;
            image.Source = images[Math.Min(state, images.Count - 1)];
        }
    }

    // The buttons' ButtonBase.Click bubbles through this bar, so the page wires ButtonBase.Click="appBar_AppButtonClick" on it.
    public class AppBarControl : UserControl
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

        public AppBarControl()
        {
            Content = panel;
        }

        public void ClearAppBar()
        {
            panel.Children.Clear();
        }

        public void AddButton(AppBarButton button)
        {
            if (!panel.Children.Contains(button))
            {
                panel.Children.Add(button);
            }
        }

        public void AddButtons(ObservableCollection<AppBarButton> buttons)
        {
            foreach (AppBarButton button in buttons)
            {
                AddButton(button);
            }
        }

        /// <summary>Shows the button and lets it be clicked.</summary>
        public void EnableButton(AppBarButton button)
        {
            button.Visibility = Visibility.Visible;
            button.IsEnabled = true;
        }
    }
}
