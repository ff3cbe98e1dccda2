/*
 * IsBlank is true for null, an empty string and whitespace-only text.
 */
namespace Syrofen.Support.Library
{
    public class StringLibrary
    {
        #region constructor
        private StringLibrary() { }
        #endregion constructor

        #region methods
        public static bool IsBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
        #endregion methods
    }
}
