using System.Windows.Controls;

namespace GfxUI
{
    /// <summary>Base of the pages MainWindow shows: it asks the page before closing and tells it when the orientation flips.</summary>
    public class MainPage : UserControl
    {
        /// <summary>True when the page may be left; a page with pending changes asks the user first.</summary>
        public virtual bool HomePageClicked()
        {
            return true;
        }

        /// <summary>Lays the page out for landscape or portrait; a page with one layout keeps it.</summary>
        public virtual void RotationChanged(bool isLandscape)
        {
        }
    }
}
