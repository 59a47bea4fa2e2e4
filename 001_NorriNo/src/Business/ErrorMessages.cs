/*
 * Turns an API exception into text for the user. Conflict and missing-auth-token codes get fixed
 * messages, and every other code falls back to the exception's own Message.
 */
namespace NorriNo.Business
{
    public class ErrorMessages
    {
        public static string GetUserFriendlyMessage(PelbeRa.Core.Exceptions.APIException ex)
        {
            //
            // Allow some exceptions to go through based on an exception code.
            //
            if (ex.Code == PelbeRa.Core.Exceptions.APIException.ExceptionCode.Conflict)
            {
                return "There was a conflict in the data. Please refresh and try again.";
            }
            if (ex.Code == PelbeRa.Core.Exceptions.APIException.ExceptionCode.AuthtokenNotFound)
            {
                return "You have been logged out.  Please log in again.";
            }

            return ex.Message;
        }
    }
}
