// Stand-in for the OPC HDA .NET client library: result codes, their texts and the host of a server.
namespace OPC
{
    public class HRESULTS
    {
        internal const int S_OK = 0;
        internal const int S_FALSE = 1;
        internal const int E_FAIL = unchecked((int)0x80004005);
        internal const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
        internal const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        internal const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);
        internal const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040004);

        #region methods
        public static bool Failed(int hresult)
        {
            return hresult < 0;
        }
        #endregion methods
    }

    public class ErrorDescriptions
    {
        #region methods
        public static string GetErrorDescription(int hresult)
        {
            switch (hresult)
            {
                case HRESULTS.E_FAIL:
                    return "Unspecified error.";
                case HRESULTS.RPC_S_SERVER_UNAVAILABLE:
                    return "The RPC server is unavailable.";
                case HRESULTS.REGDB_E_CLASSNOTREG:
                    return "Class not registered.";
                case HRESULTS.OPC_E_UNKNOWNITEMID:
                    return "The item ID is not known to the server.";
                case HRESULTS.OPC_E_INVALIDHANDLE:
                    return "The handle is invalid.";
                default:
                    return "Unknown error.";
            }
        }
        #endregion methods
    }
}

namespace OPC.Common
{
    public class Host
    {
        private string m_hostName;

        #region constructor
        public Host(string hostName)
        {
            m_hostName = hostName;
        }
        #endregion constructor

        #region properties
        public string HostName
        {
            get { return m_hostName; }
        }
        #endregion properties
    }
}
