/*
 * Sends an exception's ToString text and a newline to LogMethod if it is set; otherwise nothing is
 * logged.
 */
using System;

namespace CommonHelpers
{
    public class ExceptionHelper
    {
        public static Action<string> LogMethod;

        public static void LogError(Exception ex)
        {
            if (LogMethod != null)
            {
                LogMethod(ex.ToString() + Environment.NewLine);
            }
        }
    }
}
