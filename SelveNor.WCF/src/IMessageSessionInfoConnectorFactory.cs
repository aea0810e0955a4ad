namespace SelveNor.WCF
{
    public interface IMessageSessionInfoConnectorFactory
    {
        /// <summary>
        /// Opens a connector for a COM object such as a message item; pair it with Disconnect.
        /// </summary>
        IMessageSessionInfoConnector GetConnection(object comValue);

        /// <summary>
        /// Disconnect: Reverse the channel established from GetConnection with the same object parameter.
        /// </summary>
        /// <param name="comValue">object send to GetConnection method, e.g. COM Item: Outlook.MessageItem</param>
        /// <param name="objectRemovedPermanently">
        /// True for Outlook.MessageItem which is being closed, because there is no chance to know the Object is coming back or not.
        /// For Outlook.ContainerItem: False because it may be only a folder switching.
        /// </param>
        void Disconnect(object comValue, bool objectRemovedPermanently);
    }
}
