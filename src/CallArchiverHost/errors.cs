/*
 * Two exception types that carry only a message, so callers can catch mail-login failures and
 * Outlook-session failures separately from other errors.
 */
using System;

namespace CallArchiverHost
{
    public class GmailNotAuthenticatedException : Exception
    {
        public GmailNotAuthenticatedException(string ErrorDescription)
            : base(ErrorDescription)
        {
        }
    }

    public class CouldNotCreateOutlookSessionException : Exception
    {
        public CouldNotCreateOutlookSessionException(string ErrorDescription)
            : base(ErrorDescription)
        {
        }
    }
}
