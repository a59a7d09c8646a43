using System.ComponentModel;

namespace GfxUI.Display
{
  /// <summary>Base ViewModel class.</summary>
  public abstract class BaseViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Method for propagating an event to all subscribers of the PropertyChanged event.
    /// </summary>
    protected virtual void NotifyPropertyChanged(string propertyName)
    {
      // Copying the handler to a local first means a subscriber removed on another thread between
      // the null check and the call cannot cause a null reference.
      PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
      if (changedEventHandler == null)
        return;
      // The parameter is passed through as the changed property's name.
      changedEventHandler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Subscribe to this event to be notified of changes to properties in this view model.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
