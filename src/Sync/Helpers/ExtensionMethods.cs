using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evtetro.WMS.Sync.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The transaction codes the offline mapper works with; the numbers are those of
        /// Evtetro.WMS.Desktop.ExtensionMethod.TransactionCode.
        /// </summary>
        public enum TransactionCode
        {
            InventoryTransfers = 11,
            InventoryAdjustments = 12,
            InventoryIssues = 13,
            InventoryReceipts = 14,
            PhysicalCount = 15,
            FreezePallet = 16,
            CountCard = 18,
            Shipping = 21,
            ShippingShippingAdvice = 22,
            Invoicing = 23,
            PurchaseOrder = 31,
            Putaway = 62
        }

        /// <summary>
        /// "true" in any case gives true; anything else, null included, gives false.
        /// </summary>
        public static bool NullToBool(string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }

        public static string NullToEmptyString(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static bool IsNullOrEmpty(this object value)
        {
            return value == null || value.ToString().Length == 0;
        }

        public static int NullToZeroInt(this string value, int defaultValue = 0)
        {
            int number;
            return int.TryParse(value, out number) ? number : defaultValue;
        }

        public static int ToInt(this string value)
        {
            return value.NullToZeroInt();
        }

        public static int ToInt32(this string value)
        {
            return value.NullToZeroInt();
        }

        public static decimal ToDecimal(this string value)
        {
            decimal number;
            return decimal.TryParse(value, out number) ? number : 0;
        }

        /// <summary>
        /// For use inside a quoted SQL literal: "O'Neil" gives "O''Neil".
        /// </summary>
        public static string FixSingleQuotes(this string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static string PadSingleQuotes(this string value)
        {
            return "'" + value + "'";
        }

        public static DateTime FromUnixTime(this long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }

        /// <summary>
        /// The size of the first chunk when count items are saved in chunks of chunkSize: the
        /// part left over after whole chunks, or a whole chunk when nothing is left over.
        /// </summary>
        public static int GetRemainder(this int count, int chunkSize)
        {
            var remainder = count % chunkSize;
            return remainder == 0 ? chunkSize : remainder;
        }

        /// <summary>
        /// Runs action for each item in turn, awaiting each before the next.
        /// </summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> items, Func<T, Task> action)
        {
            foreach (var item in items)
            {
                await action(item);
            }
        }
    }
}
