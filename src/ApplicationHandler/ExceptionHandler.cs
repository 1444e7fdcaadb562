/*
 * Builds one readable text from an exception: null reference errors get their stack trace, and any
 * other exception gets its message chain.
 */
using System;

namespace ET9300Utilities.ApplicationHandler
{
    /// <summary>
    /// Static helper class to handle text messages from exceptions.
    /// </summary>
    public class ExceptionHandler
    {
        public static string GetExceptionText(Exception ex)
        {
            if (ex == null)
                return string.Empty;

            // A null reference message alone says little, so the stack trace is appended in
            // parentheses.
            if (ex is System.NullReferenceException)
            {
                System.NullReferenceException nullex = ex as System.NullReferenceException;

                return String.Format("{0}({1})", nullex.Message, nullex.StackTrace);
            }
            else
            {
                return GetExceptionStack(ex);
            }
        }

        private static string GetExceptionStack(Exception ex)
        {
            if (ex != null)
            {
                // Recurses through the inner exceptions, outer first; an exception "A" wrapping
                // "B" gives "A <- B".
                if (ex.InnerException != null)
                {
                    return String.Format("{0} <- {1}", ex.Message, GetExceptionStack(ex.InnerException));
                }
                return ex.Message;
            }
            return string.Empty;
        }
    }
}
