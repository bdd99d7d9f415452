/*
 * Wraps an error record in an exception whose message is the record's "description" entry, keeping
 * the whole record available through Error.
 */
using System;

namespace Mailbox.Errors
{
    public class ApiException : Exception
    {
        private Templates.ErrorData _error;

        public ApiException(Templates.ErrorData error)
            : base(GetDescription(error))
        {
            _error = error;
        }

        private static string GetDescription(Templates.ErrorData error)
        {
            return (string)error["description"];
        }

        public Templates.ErrorData Error
        {
            get { return _error; }
        }

    }
}
