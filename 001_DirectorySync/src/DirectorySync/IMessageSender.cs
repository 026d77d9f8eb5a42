namespace DirectorySync
{
    public interface IMessageSender
    {
        void SendMessage(string message, int port);
    }
}
