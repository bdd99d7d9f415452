/*
 * Gives the mailbox connectors their resource texts as static members. Each one passes its fixed
 * key to ResourceStore.GetString on every access. Texts without placeholders are properties. Texts
 * that take values are methods, which pass their arguments in order as an object array for the
 * stored text to fill in.
 */
namespace RalviRio.Connectors.Mailboxes {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        public static string EwsHttpBasicAuthUnauthorizedException {
            get {
                return ResourceStore.GetString("EwsHttpBasicAuthUnauthorizedException");
            }
        }

        /// <summary>
        /// The single argument is passed as a one-element array.
        /// </summary>
        public static string EwsHttpConnectionFailed(object arg0) {
            return ResourceStore.GetString("EwsHttpConnectionFailed", new object[] { arg0 });
        }

        public static string EwsHttpUnknownException(object arg0) {
            return ResourceStore.GetString("EwsHttpUnknownException", new object[] { arg0 });
        }

        /// <summary>
        /// The three arguments keep their order, so arg0, arg1 and arg2 fill the stored text's
        /// placeholders in that order.
        /// </summary>
        public static string EwsResponseException(object arg0, object arg1, object arg2) {
            return ResourceStore.GetString("EwsResponseException", new object[] { arg0, arg1, arg2 });
        }

        public static string EwsUnexpectedFormatException {
            get {
                return ResourceStore.GetString("EwsUnexpectedFormatException");
            }
        }

        public static string EwsVersionTooNewException(object arg0) {
            return ResourceStore.GetString("EwsVersionTooNewException", new object[] { arg0 });
        }

        public static string EwsVersionTooOldException {
            get {
                return ResourceStore.GetString("EwsVersionTooOldException");
            }
        }

        public static string GenericAuthenticateError(object arg0) {
            return ResourceStore.GetString("GenericAuthenticateError", new object[] { arg0 });
        }

        /// <summary>
        /// Two arguments are passed in order, arg0 first.
        /// </summary>
        public static string GenericServerError(object arg0, object arg1) {
            return ResourceStore.GetString("GenericServerError", new object[] { arg0, arg1 });
        }

        /// <summary>
        /// Both WebDav texts are plain properties with no arguments.
        /// </summary>
        public static string WebDavAuthUnauthorized {
            get {
                return ResourceStore.GetString("WebDavAuthUnauthorized");
            }
        }

        public static string WebDavAuthUnauthorizedFBA {
            get {
                return ResourceStore.GetString("WebDavAuthUnauthorizedFBA");
            }
        }
    }
}
