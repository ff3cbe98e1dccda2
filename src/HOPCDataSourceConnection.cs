/*
 * Connects to an OPC historical data access server and reads signal lists and raw historical
 * values from it. OpenImpl connects the lazily created OpcHDAServer, either by host and server
 * name or by server name alone, and CloseImpl disconnects it and clears it. The m_opcServer field
 * is therefore the shared state behind IsOpen and every read. ReadSignalsPresentInSource browses
 * the server's item names flat, while ReadSignalValues resolves one item handle, reads raw values
 * over a time window, converts each one and releases the handle. Both reads are iterators, so no
 * server call is made until the caller enumerates them.
 */
using System;
using System.Collections.Generic;

using OPCHDA;
using OPCHDA.NET;
using OPC;

using Syrofen.Support.Library;
using Syrofen.Support.Support;
using Syrofen.Support.User;

namespace Syrofen.SCADA.Domain.HOPC
{
    public class HOPCDataSourceConnection :OPCDataSourceConnectionBase
    {
        /// <summary>
        /// Created on first use by the OPCServer property and set back to null on close or after a
        /// failed connect, so null means there is no connected server object.
        /// </summary>
        private OpcHDAServer m_opcServer;
        /// <summary>
        /// A null or empty host means the server is addressed by name alone, both when connecting
        /// and when browsing for servers.
        /// </summary>
        private string m_hostName;
        private string m_opcServerName;

        #region constructor
        public HOPCDataSourceConnection(string hostName, string opcServerName)
        {
            m_hostName = hostName;
            m_opcServerName = opcServerName;
        }
        #endregion constructor

        #region static methods
        /// <summary>
        /// Returns the names of historical OPC servers on hostName, or on the local machine when
        /// hostName is null or empty. Exceptions are caught, shown as a warning when a
        /// messageHandler is given, and logged, after which an empty list is returned.
        /// </summary>
        public static IList<string> GetOPCServerList(string hostName, IMessageHandler messageHandler)
        {
            string[] serverNames = null;
            IList<string> serverNamesAsList;
            try
            {
                OpcHDAServerBrowser browser;
                if (string.IsNullOrEmpty(hostName))
                {
                    browser = new OpcHDAServerBrowser();
                }
                else
                {
                    browser = new OpcHDAServerBrowser(new OPC.Common.Host(hostName));
                }
                // serverNames stays null if this call throws, and the null check below turns that
                // into an empty list.
                browser.GetServerList(ref serverNames);
            }
            catch (InvalidCastException exc)
            {
                // A cast failure whose message contains this identifier is reported with a
                // localized hint instead of the raw exception message.
                if (exc.Message.Contains("13486D50-4821-11D2-A494-3CB306C10000"))
                {
                    string errorMessage = Support.TextManager.Current["OPCFoundationCoreComponentsNotFound"];
                    if (messageHandler != null) { messageHandler.ShowWarning(errorMessage); }
                    EventLogger.Instance.LogEvent(errorMessage, true, true, exc);
                }
                else
                {
                    if (messageHandler != null) { messageHandler.ShowWarning(exc.Message); }
                    EventLogger.Instance.LogEvent(exc.Message, true, true, exc);
                }
            }
            catch (Exception exc)
            {
                if (messageHandler != null) { messageHandler.ShowWarning(exc.Message); }
                EventLogger.Instance.LogEvent(exc.Message, true, true, exc);
            }

            if (serverNames == null)
            {
                return new List<string>();
            }

            // Copies the array into a List so the caller receives an IList with the same order.
            serverNamesAsList = new List<string>(serverNames.Length);
            foreach (string serverName in serverNames)
            {
                serverNamesAsList.Add(serverName);
            }

            return serverNamesAsList;
        }
        #endregion static methods


        #region methods

        /// <summary>
        /// tableName is used only to tag each returned signal. The browse is created with null
        /// attributes and lists item names flat, and errors are passed to HandleError, which ends
        /// the sequence with no signals.
        /// </summary>
        internal IEnumerable<ScadaSignal> ReadSignalsPresentInSource(string tableName)
        {
            EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::ReadSignalsPresentInSource() called for table '" + tableName + "'.", EventDetailsType.Verbose);

            OPCHDABrowser browser;
            int[] filterErrors;
            int errorCode = OPCServer.CreateBrowse(null, out browser, out filterErrors);
            if (OPC.HRESULTS.Failed(errorCode))
            {
                HandleError(GetErrorDescription(errorCode) + string.Format(" when browsing historical server {0}.", OPCServerName), null);
                // yield break ends the sequence after the error is reported, so the caller sees an
                // empty enumeration for this step.
                yield break;
            }
            string[] itemNames;
            errorCode = browser.GetEnum(OPCHDA_BROWSETYPE.FLAT, out itemNames);
            if (OPC.HRESULTS.Failed(errorCode))
            {
                HandleError(GetErrorDescription(errorCode) + string.Format(" when browsing historical server nodes for server {0}.", OPCServerName), null);
                yield break;
            }

            // A successful browse may still return no array, and that case is treated as no
            // signals.
            if (itemNames == null)
            {
                yield break;
            }

            foreach (string itemName in itemNames)
            {
                yield return ScadaFactory.NewScadaSignal(tableName, itemName);
            }

            yield break;
        }

        /// <summary>
        /// Reads raw values for one signal between two local times. The times are converted to UTC
        /// for the server, one item handle is obtained with client handle 1, and values are yielded
        /// one by one. The finally block runs when enumeration ends or the enumerator is disposed,
        /// so the release step also runs if the caller stops early.
        /// </summary>
        internal IEnumerable<ISignalValue> ReadSignalValues(string signalName, DateTime fromDateTime, DateTime toDateTime)
        {
            // 1. Convert the local time to OPC time.
            OPCHDAtime opcFromDateTime = NewOPCHDAtime(fromDateTime);
            OPCHDAtime opcToDateTime = NewOPCHDAtime(toDateTime);

            // These arrays have length one because the server API works on item lists, so index 0
            // below always refers to this signal.
            string[] itemIds = new[] { signalName };
            int[] itemClientHandles = new[] { 1 };
            int[] itemServerHandles = new int[1];
            int[] itemError;

            try
            {
                //2. Validate the Server Item ID
                int errorCode = OPCServer.GetItemHandles(itemIds, itemClientHandles, out itemServerHandles, out itemError);
                // The assignment inside the condition makes errorCode the per-item error when the
                // call itself succeeded, so the message describes whichever of the two failed.
                if (OPC.HRESULTS.Failed(errorCode) || OPC.HRESULTS.Failed(errorCode = itemError[0]))
                {
                    HandleError(GetErrorDescription(errorCode) + string.Format(" when reading historical signal item handles for server {0}.", OPCServerName), null);
                    yield break;
                }
                //3. Read the Raw Data
                OPCHDAitem[] itemValues;
                // Bounding values outside the window are not requested.
                bool returnBounds = false;
                TimeSpan signalTimeSpan = toDateTime - fromDateTime;
                // Requests one value per 600 seconds of the window, with a minimum of 100. A
                // 10-hour window gives 36000 / 600 = 60, which is raised to 100, while 2 days
                // gives 172800 / 600 = 288. A reversed window gives a negative count, which is
                // also raised to 100.
                int numValues = Math.Max(Convert.ToInt32(signalTimeSpan.TotalSeconds / 600d), 100);

                errorCode = OPCServer.ReadRaw(opcFromDateTime, opcToDateTime, numValues, returnBounds, itemServerHandles, out itemValues, out itemError);
                if (OPC.HRESULTS.Failed(errorCode) || OPC.HRESULTS.Failed(errorCode = itemError[0]))
                {
                    HandleError(GetErrorDescription(errorCode) + string.Format(" when reading raw signal data for server {0}.", OPCServerName), null);
                    yield break;
                }

                //4. Convert values from OPC data type to SCADA data type
                OPCHDAitem opcSignal = itemValues[0];
                // TimeStamps and Qualities are indexed in step with this array, so all three are
                // expected to have the same length.
                object[] dataValues = (object[])opcSignal.DataValues;
                for (int i = 0; i < dataValues.Length; i++)
                {
                    object value = dataValues[i];

                    // The value's column type decides its conversion. The value is yielded after
                    // the switch in every case, including after a warning or an error has been
                    // reported.
                    ColumnDataType columnDataType = ScadaSupportLibrary.GetColumnDataType(value);
                    switch (columnDataType)
                    {
                        case ColumnDataType.Boolean:
                            value = Convert.ToBoolean(value);
                            break;
                        case ColumnDataType.DateTime:
                            value = Convert.ToDateTime(value);
                            break;
                        case ColumnDataType.Double:
                            value = Convert.ToDouble(value);
                            break;
                        // Text that parses as a double under the current culture is sent on as a
                        // number, for example "12.5" becomes 12.5. Any other text is sent on
                        // unchanged as a string.
                        case ColumnDataType.InformixTextString:
                            double asDouble;
                            if (double.TryParse((string)value, out asDouble))
                            {
                                value = asDouble;
                                break;
                            }
                            else
                            {
                                //unable to convert to double, so send through as a string.
                            }
                            break;
                        case ColumnDataType.Unknown:
                            HandleWarning(Support.TextManager.Current["ReadSignalValues_Problem", OPCServerName, signalName, Support.TextManager.Current["UnusableColumnDataType"]], null);
                            break;
                        default:
                            HandleError(Support.TextManager.Current["ReadSignalValues_Problem", OPCServerName, signalName, Support.TextManager.Current["UnhandledColumnDataType"]], null);
                            break;
                    }

                    // Timestamps are converted with ToLocalTime so they match the local times the
                    // caller passed in. The server quality is mapped by ScadaSupportLibrary.
                    yield return ScadaFactory.NewSignalValue(value, opcSignal.TimeStamps[i].ToLocalTime(), ScadaSupportLibrary.SignalValueQualityFrom(opcSignal.Qualities[i]));
                }
            }
            finally
            {
                // A failed release is reported through HandleError.
                int releaseErrorCode = OPCServer.ReleaseItemHandles(itemServerHandles, out itemError);
                if (OPC.HRESULTS.Failed(releaseErrorCode))
                {
                    HandleError(GetErrorDescription(releaseErrorCode) + string.Format(" when releasing historical signal item handles for server {0}.", OPCServerName), null);
                }
            }

            yield break;
        }

        /// <summary>
        /// Opens the connection in stages. If the base class or BeforeOpenImpl declines the open,
        /// the current IsOpen state is returned. Otherwise the server is connected, by name only
        /// when no host is set, wasOpened is set on success, status details are logged and
        /// AfterOpenImpl is called. Exceptions are reported through HandleError and give false.
        /// </summary>
        protected override bool OpenImpl(IMessageHandler messageHandler, out bool wasOpened)
        {
            // Assigned before the base call because it is an out parameter, and the base call may
            // overwrite it.
            wasOpened = false;
            if (!base.OpenImpl(messageHandler, out wasOpened))
            {
                return IsOpen;
            }

            if (!BeforeOpenImpl())
            {
                return IsOpen;
            }

            try
            {
                int errorCode;
                if (string.IsNullOrEmpty(HostName))
                {
                    errorCode = OPCServer.Connect(OPCServerName);
                }
                else
                {
                    errorCode = OPCServer.Connect(HostName, OPCServerName);
                }
                EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImpl() connected to OPCServer name: '" + OPCServerName + (string.IsNullOrEmpty(HostName) ? "" : "', HostName: '" + HostName) + "', returnCode: '" + errorCode.ToString() + "'.", EventDetailsType.Verbose);

                if (OPC.HRESULTS.Failed(errorCode))
                {
                    string errorMessage = Support.TextManager.Current["HOPCDataSourceConnection_ConnectionFailed", GetErrorDescription(errorCode), OPCServerName];
                    HandleError(errorMessage, messageHandler);
                    // Clears the server object so that IsOpen reports false and the next open
                    // starts with a fresh object.
                    m_opcServer = null;
                    return false;
                }

                wasOpened = true;
                EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() OPCServer.ConnectStatus: '" + OPCServer.ConnectStatus.ToString() + "'.", EventDetailsType.Verbose);
                EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() OPCServer.ServerName: '" + OPCServer.ServerName.ToString() + "'.", EventDetailsType.Verbose);

                //Check the Status
                StatusInfo statusInfo = null;
                // Status details are only logged, so a failed status query does not fail the open.
                if (!OPC.HRESULTS.Failed(OPCServer.GetHistorianStatus(ref statusInfo)))
                {
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.BuildNumber: '" + statusInfo.BuildNumber.ToString() + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.MajorVersion: '" + statusInfo.MajorVersion.ToString() + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.MaxReturnValues: '" + statusInfo.MaxReturnValues.ToString() + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.MinorVersion: '" + statusInfo.MinorVersion.ToString() + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.Status: '" + statusInfo.Status.ToString() + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() StatusInfo.StatusString: '" + statusInfo.StatusString + "'.", EventDetailsType.Verbose);
                    EventLogger.Instance.LogDebugEvent(":HOPCDataSourceConnection::OpenImplCore() VendorInfo.StatusString: '" + statusInfo.VendorInfo + "'.", EventDetailsType.Verbose);
                }
                AfterOpenImpl();
            }
            catch (InvalidCastException exc)
            {
                // The same identifier check as in GetOPCServerList, here reported through
                // HandleError.
                if (exc.Message.Contains("13486D50-4821-11D2-A494-3CB306C10000"))
                {
                    string errorMessage = Support.TextManager.Current["OPCFoundationCoreComponentsNotFound"];
                    HandleError(errorMessage, messageHandler);
                    return false;
                }

                HandleError(exc, messageHandler);
                return false;
            }
            catch (Exception exc)
            {
                HandleError(exc, messageHandler);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only that a server name is present. The host may be blank because a blank host
        /// connects by server name alone.
        /// </summary>
        protected override TestConnectionResult TestConnectionPreValidation(IMessageHandler messageHandler)
        {
            if (StringLibrary.IsBlank(OPCServerName))
            {
                string errorMessage = Support.TextManager.Current["TestConnection_ConnectionPropertiesIncomplete"];
                HandleInformation(errorMessage, messageHandler);
                return TestConnectionResult.ConnectionFailed;
            }

            return TestConnectionResult.Success;
        }

        protected override void CloseImpl()
        {
            //return silently if we're already closed.
            if (m_opcServer == null)
            {
                return;
            }

            // The finally block clears the field and calls the base close even if Disconnect
            // throws.
            try
            {
                OPCServer.Disconnect();
            }
            catch (Exception exc)
            {
                HandleError(exc, null);
            }
            finally
            {
                m_opcServer = null;
                base.CloseImpl();
            }
        }

        private OPCHDAtime NewOPCHDAtime(DateTime localTime)
        {
            // ToUniversalTime treats an Unspecified kind as local and leaves a Utc kind unchanged.
            OPCHDAtime opcTime = new OPCHDAtime();
            opcTime.Time = localTime.ToUniversalTime();
            return opcTime;
        }

        private string GetErrorDescription(int hresult)
        {
            // Appends the code in hex. For example, -1 gives "(0xFFFFFFFF)", because negative
            // codes print as their 32-bit two's complement.
            return ErrorDescriptions.GetErrorDescription(hresult) + " (0x" + hresult.ToString("X") + ")";
        }

        #endregion methods

        #region properties

        public override bool IsOpen
        {
            get 
            {
                // The field is checked rather than the OPCServer property, so asking whether the
                // connection is open never creates a server object. Otherwise the server's own
                // connected flag decides.
                if (m_opcServer == null)
                {
                    return false;
                }
                return OPCServer.isConnected();
            }
        }

        /// <summary>
        /// Created on first access, so the reads and OpenImpl share one object until CloseImpl or a
        /// failed connect clears the field.
        /// </summary>
        public OpcHDAServer OPCServer
        {
            get
            {
                if (m_opcServer == null)
                {
                    m_opcServer = new OpcHDAServer();
                }
                return m_opcServer;
            }
        }

        private string HostName
        {
            get { return m_hostName; }
        }

        private string OPCServerName
        {
            get { return m_opcServerName; }
        }
        #endregion properties
    }
}
