namespace Syrofen.Support.User
{
    /// <summary>
    /// Shows messages to the user; the program that calls the library hands it in.
    /// </summary>
    public interface IMessageHandler
    {
        #region methods
        void ShowError(string message);
        void ShowWarning(string message);
        void ShowInformation(string message);
        #endregion methods
    }
}
