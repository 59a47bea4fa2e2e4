/*
 * Limits feedback messages to 1000 characters. Null or empty passes, 1000 characters passes, and
 * 1001 throws ValidationException.
 */
using PelbeRa.Core.Exceptions;

namespace PelbeRa.Core.Validators
{
    public class FeedbackValidator
    {
        public const int MaxFeedbackMessageLength = 1000;

        public static void ValidateFeedbackMessage(string message)
        {
            if (!string.IsNullOrEmpty(message) && (message.Length > MaxFeedbackMessageLength)) {
                throw new ValidationException(string.Format("Message must not exceed {0} characters", MaxFeedbackMessageLength));
            }
        }
    }
}
