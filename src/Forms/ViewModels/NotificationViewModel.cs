using System.ComponentModel;

namespace LanlaZa.DesignServiceApplication.Forms.ViewModels
{
  /// <summary>
  /// Base of the view models: raises <see cref="PropertyChanged"/> for the controls bound to them
  /// </summary>
  public abstract class NotificationViewModel : INotifyPropertyChanged
  {
    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raise the change notification of a property
    /// </summary>
    /// <param name="propertyName">The name of the changed property</param>
    protected void OnPropertyChanged(string propertyName) =>
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
