// Stand-in for the OPC HDA .NET client library and its historian servers: each file <server name>.csv in the
// folder that OPCHDA_SERVER_DIR names is a server on this machine, one raw value a line:
// item id,type (R8, I4, BOOL, BSTR, DATE or EMPTY),UTC time stamp (ISO 8601),quality,value
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using OPC;
using OPC.Common;
using OPCHDA;

namespace OPCHDA.NET
{
    public class OpcHDAServerBrowser
    {
        private string m_hostName;

        #region constructor
        public OpcHDAServerBrowser()
        {
        }

        public OpcHDAServerBrowser(Host host)
        {
            m_hostName = host.HostName;
        }
        #endregion constructor

        #region methods
        public void GetServerList(ref string[] serverNames)
        {
            string folder = HistorianFolder.FolderPath;
            if (!HistorianFolder.IsThisMachine(m_hostName))
            {
                // Any host other than this machine fails here with RPC_S_SERVER_UNAVAILABLE,
                // whereas the real browser asks that host over DCOM.
                throw new COMException(ErrorDescriptions.GetErrorDescription(HRESULTS.RPC_S_SERVER_UNAVAILABLE), HRESULTS.RPC_S_SERVER_UNAVAILABLE);
            }
            serverNames = Directory.GetFiles(folder, "*.csv").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }
        #endregion methods
    }

    public class StatusInfo
    {
        public int BuildNumber;
        public int MajorVersion;
        public int MinorVersion;
        public int MaxReturnValues;
        public int Status;
        public string StatusString;
        public string VendorInfo;
    }

    public class OpcHDAServer
    {
        private string m_serverName;
        private int m_connectStatus;
        // Null while not connected.
        private List<RawValue> m_rawValues;
        private List<string> m_itemIds;

        #region methods
        public int Connect(string serverName)
        {
            return Connect(null, serverName);
        }

        public int Connect(string hostName, string serverName)
        {
            string file = Path.Combine(HistorianFolder.FolderPath, serverName + ".csv");
            m_serverName = serverName;
            if (!HistorianFolder.IsThisMachine(hostName))
            {
                m_connectStatus = HRESULTS.RPC_S_SERVER_UNAVAILABLE;
            }
            else if (!File.Exists(file))
            {
                m_connectStatus = HRESULTS.REGDB_E_CLASSNOTREG;
            }
            else
            {
                m_rawValues = File.ReadLines(file).Where(line => line.Trim().Length > 0).Select(RawValue.Parse).ToList();
                m_itemIds = m_rawValues.Select(rawValue => rawValue.ItemId).Distinct().ToList();
                m_connectStatus = HRESULTS.S_OK;
            }
            return m_connectStatus;
        }

        public int Disconnect()
        {
            m_rawValues = null;
            m_itemIds = null;
            return HRESULTS.S_OK;
        }

        public bool isConnected()
        {
            return m_rawValues != null;
        }

        public int GetHistorianStatus(ref StatusInfo statusInfo)
        {
            if (!isConnected())
            {
                return HRESULTS.E_FAIL;
            }
            // The status is fixed here, always version 1 and 'Up', unlike a real historian, which
            // reports its own state.
            statusInfo = new StatusInfo { MajorVersion = 1, BuildNumber = 1, Status = 1, StatusString = "Up", VendorInfo = "Stand-in historian " + m_serverName + ".csv" };
            return HRESULTS.S_OK;
        }

        /// <summary>
        /// The filters are ignored here; a real OPC HDA server limits the browse to items matching
        /// them.
        /// </summary>
        public int CreateBrowse(object[] filters, out OPCHDABrowser browser, out int[] errors)
        {
            errors = new int[0];
            browser = isConnected() ? new OPCHDABrowser(m_itemIds.ToArray()) : null;
            return isConnected() ? HRESULTS.S_OK : HRESULTS.E_FAIL;
        }

        /// <summary>
        /// The server handle of an item is its place among the item ids, from 1; an unknown item gets 0.
        /// </summary>
        public int GetItemHandles(string[] itemIds, int[] clientHandles, out int[] serverHandles, out int[] errors)
        {
            serverHandles = new int[itemIds.Length];
            errors = new int[itemIds.Length];
            if (!isConnected())
            {
                return HRESULTS.E_FAIL;
            }
            for (int i = 0; i < itemIds.Length; i++)
            {
                serverHandles[i] = m_itemIds.IndexOf(itemIds[i]) + 1;
                errors[i] = serverHandles[i] == 0 ? HRESULTS.OPC_E_UNKNOWNITEMID : HRESULTS.S_OK;
            }
            return errors.Contains(HRESULTS.OPC_E_UNKNOWNITEMID) ? HRESULTS.S_FALSE : HRESULTS.S_OK;
        }

        /// <summary>
        /// The values with startTime &lt;= time stamp &lt; endTime, in time order, at most numValues of each item.
        /// </summary>
        public int ReadRaw(OPCHDAtime startTime, OPCHDAtime endTime, int numValues, bool bounds, int[] serverHandles, out OPCHDAitem[] items, out int[] errors)
        {
            items = new OPCHDAitem[serverHandles.Length];
            int result = CheckHandles(serverHandles, out errors);
            if (result == HRESULTS.E_FAIL)
            {
                return result;
            }
            for (int i = 0; i < serverHandles.Length; i++)
            {
                string itemId = errors[i] == HRESULTS.S_OK ? m_itemIds[serverHandles[i] - 1] : null;
                List<RawValue> rawValues = m_rawValues.Where(rawValue => rawValue.ItemId == itemId && rawValue.TimeStamp >= startTime.Time && rawValue.TimeStamp < endTime.Time).OrderBy(rawValue => rawValue.TimeStamp).Take(numValues).ToList();
                items[i] = new OPCHDAitem();
                items[i].DataValues = rawValues.Select(rawValue => rawValue.Value).ToArray();
                items[i].TimeStamps = rawValues.Select(rawValue => rawValue.TimeStamp).ToArray();
                items[i].Qualities = rawValues.Select(rawValue => rawValue.Quality).ToArray();
            }
            return result;
        }

        public int ReleaseItemHandles(int[] serverHandles, out int[] errors)
        {
            return CheckHandles(serverHandles, out errors);
        }

        private int CheckHandles(int[] serverHandles, out int[] errors)
        {
            errors = new int[serverHandles.Length];
            if (!isConnected())
            {
                return HRESULTS.E_FAIL;
            }
            for (int i = 0; i < serverHandles.Length; i++)
            {
                errors[i] = serverHandles[i] > 0 && serverHandles[i] <= m_itemIds.Count ? HRESULTS.S_OK : HRESULTS.OPC_E_INVALIDHANDLE;
            }
            return errors.Contains(HRESULTS.OPC_E_INVALIDHANDLE) ? HRESULTS.S_FALSE : HRESULTS.S_OK;
        }
        #endregion methods

        #region properties
        public int ConnectStatus
        {
            get { return m_connectStatus; }
        }

        public string ServerName
        {
            get { return m_serverName; }
        }
        #endregion properties
    }

    internal class HistorianFolder
    {
        #region methods
        internal static bool IsThisMachine(string hostName)
        {
            return string.IsNullOrWhiteSpace(hostName)
                || string.Equals(hostName, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(hostName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }
        #endregion methods

        #region properties
        /// <summary>
        /// Without the folder OPC is not installed here, and the server list interface can't be had.
        /// </summary>
        internal static string FolderPath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("OPCHDA_SERVER_DIR");
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    throw new InvalidCastException("Unable to cast to the server list interface {13486D50-4821-11D2-A494-3CB306C10000}.");
                }
                return folder;
            }
        }
        #endregion properties
    }

    internal class RawValue
    {
        public string ItemId;
        public DateTime TimeStamp;
        public int Quality;
        public object Value;

        #region methods
        internal static RawValue Parse(string line)
        {
            string[] fields = line.Split(new[] { ',' }, 5);
            RawValue rawValue = new RawValue();
            rawValue.ItemId = fields[0];
            rawValue.TimeStamp = DateTime.Parse(fields[2], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            rawValue.Quality = int.Parse(fields[3], CultureInfo.InvariantCulture);
            switch (fields[1])
            {
                case "R8":
                    rawValue.Value = double.Parse(fields[4], CultureInfo.InvariantCulture);
                    break;
                case "I4":
                    rawValue.Value = int.Parse(fields[4], CultureInfo.InvariantCulture);
                    break;
                case "BOOL":
                    rawValue.Value = bool.Parse(fields[4]);
                    break;
                case "BSTR":
                    rawValue.Value = fields[4];
                    break;
                case "DATE":
                    rawValue.Value = DateTime.Parse(fields[4], CultureInfo.InvariantCulture);
                    break;
                case "EMPTY":
                    rawValue.Value = null;
                    break;
                default:
                    throw new FormatException("Unknown value type '" + fields[1] + "' in line: " + line);
            }
            return rawValue;
        }
        #endregion methods
    }
}
