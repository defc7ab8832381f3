/*
 * Throws when an argument check fails. True raises an ArgumentException carrying the message.
 * NotNull raises an ArgumentNullException, whose constructor treats the message as the parameter
 * name.
 */
using System;

namespace Evtetro.WMS.Desktop.Utilities
{
    /// <summary>
    /// Argument checks of the URL builders and services.
    /// </summary>
    public static class Assert
    {
        public static void True(bool condition, string message = "")
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        public static void NotNull(object value, string message = "")
        {
            if (value == null)
            {
                throw new ArgumentNullException(message);
            }
        }
    }
}
