/*
 * Base for OPC connections in which Open, Close and TestConnection forward to overridable hooks.
 * The Handle helpers send each message to the EventLogger trace and, when a handler is given, to
 * the user. TestConnection runs the pre-validation, then opens, and closes again only a connection
 * it opened itself.
 */
using System;

using Syrofen.Support.Support;
using Syrofen.Support.User;

namespace Syrofen.SCADA.Domain
{
    public abstract class OPCDataSourceConnectionBase : IDataSourceConnection
    {
        #region methods
        public bool Open(IMessageHandler messageHandler)
        {
            bool wasOpened;
            // The caller of Open only needs success; whether this call opened the connection
            // matters just to TestConnection.
            return OpenImpl(messageHandler, out wasOpened);
        }

        public void Close()
        {
            CloseImpl();
        }

        public TestConnectionResult TestConnection(IMessageHandler messageHandler)
        {
            TestConnectionResult result = TestConnectionPreValidation(messageHandler);
            // A failed pre-validation is returned at once, without any attempt to open.
            if (result != TestConnectionResult.Success)
            {
                return result;
            }

            bool wasOpened;
            bool isOpen = OpenImpl(messageHandler, out wasOpened);
            // A connection that was open before the test stays open.
            if (wasOpened)
            {
                Close();
            }
            // The result follows OpenImpl's return alone; wasOpened only decides the closing.
            return isOpen ? TestConnectionResult.Success : TestConnectionResult.ConnectionFailed;
        }

        /// <summary>
        /// Declines (false) when the connection is already open, so that an override keeps it.
        /// </summary>
        protected virtual bool OpenImpl(IMessageHandler messageHandler, out bool wasOpened)
        {
            wasOpened = false;
            return !IsOpen;
        }

        protected virtual bool BeforeOpenImpl()
        {
            return true;
        }

        protected virtual void AfterOpenImpl()
        {
        }

        protected virtual void CloseImpl()
        {
        }

        protected virtual TestConnectionResult TestConnectionPreValidation(IMessageHandler messageHandler)
        {
            return TestConnectionResult.Success;
        }

        protected void HandleError(string errorMessage, IMessageHandler messageHandler)
        {
            EventLogger.Instance.LogEvent(errorMessage, true, false, null);
            // With a null handler the message is only logged.
            if (messageHandler != null) { messageHandler.ShowError(errorMessage); }
        }

        protected void HandleError(Exception exc, IMessageHandler messageHandler)
        {
            // The trace gets the message with exc.ToString() in parentheses, stack trace included,
            // while the user sees only exc.Message.
            EventLogger.Instance.LogEvent(exc.Message, true, true, exc);
            if (messageHandler != null) { messageHandler.ShowError(exc.Message); }
        }

        protected void HandleWarning(string warningMessage, IMessageHandler messageHandler)
        {
            // Warnings and information go to the trace under the category Event, errors under
            // Error.
            EventLogger.Instance.LogEvent(warningMessage, false, false, null);
            if (messageHandler != null) { messageHandler.ShowWarning(warningMessage); }
        }

        protected void HandleInformation(string informationMessage, IMessageHandler messageHandler)
        {
            EventLogger.Instance.LogEvent(informationMessage, false, false, null);
            if (messageHandler != null) { messageHandler.ShowInformation(informationMessage); }
        }
        #endregion methods

        #region properties
        public abstract bool IsOpen { get; }
        #endregion properties
    }
}
