/*
 * One shared TextManager reads the program's texts from the resources named after this type,
 * chosen for the current UI culture. The second indexer fills a text's placeholders with
 * string.Format.
 */
using System.Resources;

namespace Syrofen.Support
{
    /// <summary>
    /// The program's texts, from TextManager.resx beside this file.
    /// </summary>
    public class TextManager
    {
        private static TextManager m_current = new TextManager();
        private ResourceManager m_resourceManager;

        #region constructor
        private TextManager()
        {
            m_resourceManager = new ResourceManager(typeof(TextManager));
        }
        #endregion constructor

        #region properties
        public static TextManager Current
        {
            get { return m_current; }
        }

        public string this[string key]
        {
            // A missing key gives null, and the formatting indexer then throws
            // ArgumentNullException.
            get { return m_resourceManager.GetString(key); }
        }

        public string this[string key, params object[] arguments]
        {
            get { return string.Format(this[key], arguments); }
        }
        #endregion properties
    }
}
