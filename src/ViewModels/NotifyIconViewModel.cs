using System.ComponentModel;

namespace Renmenia.ViewModels
{
    // The connection status shown by the tray icon
    public class NotifyIconViewModel : INotifyPropertyChanged
    {
        private ConnectionStatus connectionStatus = ConnectionStatus.Disconnected;

        public ConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                connectionStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
