// Stand-in for the OPC HDA .NET client library: browsing, items and times of a historian server.
using System;

namespace OPCHDA
{
    public enum OPCHDA_BROWSETYPE
    {
        FLAT = 3
    }

    public class OPCHDABrowser
    {
        private string[] m_itemIds;

        #region constructor
        internal OPCHDABrowser(string[] itemIds)
        {
            m_itemIds = itemIds;
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// The servers here have no tree, so every browse type lists all item ids.
        /// </summary>
        public int GetEnum(OPCHDA_BROWSETYPE browseType, out string[] itemIds)
        {
            itemIds = (string[])m_itemIds.Clone();
            return OPC.HRESULTS.S_OK;
        }
        #endregion methods
    }

    public class OPCHDAitem
    {
        /// <summary>
        /// An object[] of the values, parallel to TimeStamps and Qualities.
        /// </summary>
        public object DataValues;
        public DateTime[] TimeStamps;
        public int[] Qualities;
    }

    public class OPCHDAtime
    {
        /// <summary>
        /// UTC.
        /// </summary>
        public DateTime Time;
    }
}
