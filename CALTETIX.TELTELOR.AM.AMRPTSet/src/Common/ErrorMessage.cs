/*
 * Builds a resource key from the prefix and the code, e.g. 1001 gives "ERROR_MESSAGE_1001", and
 * returns the string that CALTETIX.Resources.AM.ResourceManager holds under that key for
 * AM.Culture.
 */
namespace CALTETIX.TELTELOR.AM.Common {
    public class ErrorMessage {
        private static string format = "ERROR_MESSAGE_";

        internal static string GetErrorMessage(int errorCode) {
            return CALTETIX.Resources.AM.ResourceManager.GetString(format + errorCode.ToString(), CALTETIX.Resources.AM.Culture);
        }
    }
}
