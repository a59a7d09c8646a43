using System.Windows;
using System.Windows.Controls;
using GfxUI.CustomControls;
using GfxUI.DataHandler;

namespace GfxUI.Display
{
    /// <summary>
    /// The wireless display tab: the picture size (percent) the driver gives a wireless display.
    /// A moved slider is a pending change until Apply writes it; the backup is the confirmed value
    /// that Cancel (or a refused Apply) puts back.
    /// </summary>
    public class WirelessDisplay : UserControl
    {
        private readonly GfxSliderControl pictureSizeSlider = new GfxSliderControl();
        private readonly GfxSliderControlViewModel pictureSize;
        private uint backupValue;

        public WirelessDisplay()
        {
            pictureSize = new GfxSliderControlViewModel(Utils.LoadResource("WirelessDisplay"), 0.0, 100.0, 0.0, PictureSizeChanged, 1f);
            pictureSizeSlider.DataContext = pictureSize;
            Content = pictureSizeSlider;
            InitializePictureSizeControl();
            if (MainWindow.IsLandscape)
            {
                LandscapeUI();
            }
            else
            {
                PortraitUI();
            }
        }

        /// <summary>
        /// True from an Apply that wrote a new picture size until it is kept or put back: the page
        /// need not refresh its displays for that change.
        /// </summary>
        public bool ValueChanged { get; set; }

        /// <summary>Reads the picture size from the driver into the slider and the backup.</summary>
        public void InitializePictureSizeControl()
        {
            backupValue = IgfxDH.DataHandler.get_WirelessPictureSize();
            pictureSize.Value = backupValue;
            ValueChanged = false;
        }

        /// <summary>Writes the slider's value to the driver; the backup stays until UpdateBackupValue.</summary>
        public void OnApply()
        {
            uint size = (uint)pictureSize.Value;
            if (size != IgfxDH.DataHandler.get_WirelessPictureSize())
            {
                IgfxDH.DataHandler.set_WirelessPictureSize(size);
                ValueChanged = true;
            }
        }

        /// <summary>Puts the backup value back in the driver and the slider.</summary>
        public void OnCancel()
        {
            if (backupValue != IgfxDH.DataHandler.get_WirelessPictureSize())
            {
                IgfxDH.DataHandler.set_WirelessPictureSize(backupValue);
            }
            pictureSize.Value = backupValue;
            ValueChanged = false;
        }

        /// <summary>Takes the applied value as the new backup.</summary>
        public void UpdateBackupValue()
        {
            backupValue = IgfxDH.DataHandler.get_WirelessPictureSize();
            ValueChanged = false;
        }

        /// <summary>Apply and Cancel are enabled exactly while the slider holds a value other than the backup.</summary>
        public void UpdateApplyCancelButtons()
        {
            bool pending = (uint)pictureSize.Value != backupValue;
            DisplayMainPage.UpdateButton(DisplayMainPage.applyButton, pending);
            DisplayMainPage.UpdateButton(DisplayMainPage.cancelButton, pending);
        }

        public void LandscapeUI()
        {
            pictureSizeSlider.Width = 400;
            pictureSizeSlider.HorizontalAlignment = HorizontalAlignment.Left;
            pictureSizeSlider.Margin = new Thickness(20);
        }

        public void PortraitUI()
        {
            pictureSizeSlider.Width = double.NaN;
            pictureSizeSlider.HorizontalAlignment = HorizontalAlignment.Stretch;
            pictureSizeSlider.Margin = new Thickness(10);
        }

        private void PictureSizeChanged(double value)
        {
            // The page's Apply/Cancel buttons are shared by every tab: only this tab, when shown, sets them.
            if (IsVisible)
            {
                UpdateApplyCancelButtons();
            }
        }
    }
}
