/*
 * Wraps a CadPlatform for the setup dialog's list. It passes name, path and support flag through
 * read-only and keeps a selection flag that raises PropertyChanged so bindings update.
 * ProjectStudioStarter.Setup later takes the first selected entry.
 */
using System.ComponentModel;

namespace StartApplication
{
    public sealed class CadPlatformViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public CadPlatformViewModel(CadPlatform cadPlatform, bool isSelected)
        {
            _isSelected = isSelected;
            Platform = cadPlatform;
        }

        public CadPlatform Platform { get; }
        public bool IsSupported => Platform.IsSupported;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raised even when the value is unchanged. Only IsSelected notifies; the other
                // properties read straight from Platform.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string ProductName => Platform.ProductName;

        public string Location => Platform.Location;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot lead to invoking null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
