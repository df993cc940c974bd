namespace Renmenia.ViewModels
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectFailed
    }
}
