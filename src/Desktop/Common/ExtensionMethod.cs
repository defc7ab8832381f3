/*
 * Gathers the enums and constants that number transactions and name keys, together with string,
 * number, date, version, colour, threading and profile helpers for the desktop screens. Most
 * parsing helpers absorb bad input and return 0, empty, MinValue or a 0.0 version instead of
 * throwing. ToDecimalNullable is the number parser that reports failure, as null.
 * DeNormalizeVersion is what CheckForUpdates uses to compare versions. SafeInvoke and SafeInvokeV
 * move a call onto the thread that owns an ISynchronizeInvoke target when that is needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Evtetro.WMS.Desktop.DataAccess;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public static class ExtensionMethod
    {
        /// <summary>
        /// Transaction codes as the web service and the PopulateMaster table number them
        /// (1x inventory, 2x shipping, 3x purchasing, 6x returns, 7x manufacturing).
        /// The codes from 100 on belong to the warehouse screens.
        /// Evtetro.WMS.Sync.Helpers.ExtensionMethods.TransactionCode repeats the numbers it uses.
        /// </summary>
        public enum TransactionCode
        {
            /// <summary>
            /// The numbers must match the other side, so leave gaps such as 17, 20 and 24 empty and
            /// never renumber a member.
            /// </summary>
            InventoryTransfers = 11,
            InventoryAdjustments = 12,
            InventoryIssues = 13,
            InventoryReceipts = 14,
            PhysicalCount = 15,
            FreezePallet = 16,
            CountCard = 18,
            ItemLookup = 19,
            Shipping = 21,
            ShippingShippingAdvice = 22,
            Invoicing = 23,
            ShipByPickTicket = 25,
            ItemPick = 26,
            PurchaseOrder = 31,
            RMAReceipt = 61,
            Putaway = 62,
            PartsUsage = 71,
            AutoIssue = 72,
            LaborTracking = 73,
            MakeToStock = 74,
            TimeCard = 75,
            PartsReceipt = 76,
            EmployeeTimeTracking = 77,
            StatusUpdate = 78,
            WarehouseSetup = 100,
            /// <summary>
            /// Members from here on take consecutive values: PalletInq is 101, ChangeStandardCost
            /// 102 and so on, so inserting a member shifts every later code.
            /// </summary>
            PalletInq,
            ChangeStandardCost,
            ItemLabelPrinting,
            PickByWorkOrderClose,
            PrintMultipleInvoice,
            PrintReshipment,
            PrintSingleInvoice,
            RcvASNReceipts,
            RcvInterWarehouseTransfer,
            RcvPOByPONumber,
            RcvPOByVendor,
            RcvPalletReceipts,
            RcvPutAwayVerification,
            RcvRmaByPO,
            RcvVoidShipment,
            ShipBatchInvoice,
            ShipBillOfLading,
            ShipByBatchPick,
            ShipBySalesOrder,
            ShipPackingSlip,
            ShipSingleInvoice,
            TrfItem,
            TrfLotByItem,
            TrfLotNumberByItem,
            TrfPalletContents,
            TrfSerialQty
        }

        /// <summary>
        /// Modification keys of the setup, compared by name with the upper-cased KeyName.
        /// </summary>
        public enum ModificationCode
        {
            /// <summary>
            /// Matched by member name, so renaming a member changes which key it matches.
            /// </summary>
            WH_FINISH_ITEM_BTN,
            WH_FDA
        }

        /// <summary>
        /// Application keys that also serve as the web service's controller names.
        /// </summary>
        public static class ApplicationFlow
        {
            public const string TimeCard = "TimeCard";
            public const string TimeCardReview = "TimeCardReview";
        }

        public static string NullToEmptyString(this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// A string argument binds to the string overload, the more specific match; this one calls
        /// ToString on any other non-null value.
        /// </summary>
        public static string NullToEmptyString(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static string RemoveAll(this string value, char character)
        {
            // Needs a non-null value; for example "12-34-5" with '-' gives "12345".
            return value.Replace(character.ToString(), string.Empty);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string EmptyStringToNull(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static bool ContainsOrStartsWith(this string value, string search)
        {
            if (value == null || search == null)
            {
                return false;
            }
            // Null on either side gives false instead of throwing; the match is case-sensitive.
            return value.StartsWith(search) || value.Contains(search);
        }

        /// <summary>
        /// The part at index when value is split at separator; empty when there is none.
        /// </summary>
        public static string Tokenize(this string value, int index, char separator)
        {
            var parts = value.NullToEmptyString().Split(separator);
            // For example, "A|B|C" with index 1 and '|' gives "B", while index 3 or -1 gives
            // empty; a null value yields empty for every index.
            return index >= 0 && index < parts.Length ? parts[index] : string.Empty;
        }

        /// <summary>
        /// Escapes a value for use inside a URL, e.g. "A B#1" gives "A%20B%231".
        /// </summary>
        public static string ToUrlFriendly(this string value)
        {
            // Null is escaped as an empty string.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        public static string ReplacePoundsForUrl(this string value)
        {
            // Escapes only '#', so "PO#12" gives "PO%2312" and every other character stays as it
            // is.
            return value.NullToEmptyString().Replace("#", "%23");
        }

        public static string PadSingleQuotes(this string value)
        {
            // A null value gives two quotes with nothing between them.
            return "'" + value + "'";
        }

        /// <summary>
        /// Puts a space between the characters, so speech reads them one by one.
        /// </summary>
        public static string FormatForChars(this string value)
        {
            // For example, "AB12" gives "A B 1 2"; null gives empty.
            return string.Join(" ", value.NullToEmptyString().ToCharArray());
        }

        /// <summary>
        /// "0830" gives "08:30".
        /// </summary>
        public static string ConvertStringToTimeFormat(this string value)
        {
            var text = value.NullToEmptyString().Trim();
            // Only the last two characters become the minutes, so "830" gives "8:30"; two or fewer
            // characters, such as "45", come back trimmed with no colon.
            return text.Length > 2 ? text.Substring(0, text.Length - 2) + ":" + text.Substring(text.Length - 2) : text;
        }

        public static string StringToShortTime(this string value)
        {
            DateTime date;
            // Unparsable input gives empty; the time is formatted in the current culture.
            return DateTime.TryParse(value, out date) ? date.ToShortTimeString() : string.Empty;
        }

        /// <summary>
        /// An entered date, "MMddyyyy" or any date the culture reads, e.g. "03152024"; MinValue
        /// when it is not a date.
        /// </summary>
        public static DateTime StringToShortDateFormatted(this string value)
        {
            DateTime date;
            // The exact MMddyyyy form is tried first, so an eight-digit entry is not left to the
            // culture parser; null fails both parsers and gives MinValue.
            if (DateTime.TryParseExact(value, "MMddyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(value, out date))
            {
                // .Date drops any time part the culture parser accepted.
                return date.Date;
            }
            return DateTime.MinValue;
        }

        public static string StringToShortDate(this string value)
        {
            DateTime date;
            return DateTime.TryParse(value, out date) ? date.ToShortDateString() : string.Empty;
        }

        public static string ConvertArrayToString(this string[] array)
        {
            // For example, ["A","B"] gives "A,B".
            return array == null ? string.Empty : string.Join(",", array);
        }

        public static bool IsNumber(this string value)
        {
            // Digits only: "123" is true, while "-1", "1.5" and empty are false; char.IsDigit also
            // accepts decimal digits from other scripts.
            return !string.IsNullOrEmpty(value) && value.All(char.IsDigit);
        }

        public static bool IsNumeric(this string value)
        {
            decimal number;
            // Parses in the current culture, so signs, decimal points and group separators pass.
            return decimal.TryParse(value, out number);
        }

        public static int ToInt(this string value)
        {
            int number;
            // Bad text or overflow gives 0; for example, "3000000000" is too large for int and
            // gives 0.
            return int.TryParse(value, out number) ? number : 0;
        }

        public static short ToInt16(this string value)
        {
            short number;
            // Values outside the short range, such as "40000", give 0.
            return short.TryParse(value, out number) ? number : (short)0;
        }

        public static int ToInt32(this string value)
        {
            return value.ToInt();
        }

        public static long ToInt64(this string value)
        {
            long number;
            return long.TryParse(value, out number) ? number : 0;
        }

        public static decimal ToDecimal(this string value)
        {
            decimal number;
            return decimal.TryParse(value, out number) ? number : 0;
        }

        public static decimal? ToDecimalNullable(this string value)
        {
            decimal number;
            return decimal.TryParse(value, out number) ? number : (decimal?)null;
        }

        public static decimal NullToZeroDecimal(this decimal value)
        {
            return value;
        }

        public static decimal NullToZeroDecimal(this string value)
        {
            // Bad text gives 0, the same as ToDecimal.
            return value.ToDecimal();
        }

        /// <summary>
        /// "a.b.c.d" gives a.bbccd (b and c two digits each), as ConnectIT does; a shorter
        /// version such as "6.10" is read as a plain number.
        /// </summary>
        public static double VersionToDouble(this string value)
        {
            double result;
            var parts = value.NullToEmptyString().Split(new[] { '.' }, 4);
            if (parts.Length == 4)
            {
                double.TryParse($"{parts[0]}.{parts[1].ToInt():D2}{parts[2].ToInt():D2}{parts[3]}", NumberStyles.Float, CultureInfo.InvariantCulture, out result);
                return result;
            }
            // Any other part count is parsed as it stands: "6.10" gives 6.1, while "6.1.2" fails
            // and gives 0.
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// The version as a comparable Version; 0.0 when it cannot be read.
        /// </summary>
        public static Version DeNormalizeVersion(this string value)
        {
            Version version;
            return Version.TryParse(value.NullToEmptyString().Trim(), out version) ? version : new Version(0, 0);
        }

        public static Color ColorFromName(this string value)
        {
            try
            {
                // Accepts what the Xamarin.Forms converter reads, such as "Red" or "#FF0000";
                // anything it rejects gives Color.Default.
                return (Color)new ColorTypeConverter().ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return Color.Default;
            }
        }

        public static string SizeSuffix(this long value)
        {
            string[] suffixes = { "bytes", "KB", "MB", "GB", "TB" };
            decimal size = value;
            var index = 0;
            // For example, 1536 divides once to 1.5 and prints "1.5 KB". Sizes beyond TB stay in
            // TB, and Math.Abs lets negative values scale too.
            while (Math.Abs(size) >= 1024 && index < suffixes.Length - 1)
            {
                size /= 1024;
                index++;
            }
            return string.Format("{0:n1} {1}", size, suffixes[index]);
        }

        public static T CloneJson<T>(this T source)
        {
            // Deep copy by a JSON round trip, so only what Json.NET serialises survives; null
            // gives default(T).
            return source == null ? default(T) : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        public static IEnumerable<T> FastReverse<T>(this IList<T> items)
        {
            // Walks the list by index from the end, lazily and without copying it, so changes made
            // to the list before enumeration ends show up in the result.
            for (var i = items.Count - 1; i >= 0; i--)
            {
                yield return items[i];
            }
        }

        public static SortableBindingList<T> ToSortedBindingList<T>(this IEnumerable<T> items)
        {
            // ToList copies the sequence before it is wrapped, so later changes to the source do
            // not appear in the list.
            return new SortableBindingList<T>(items.ToList());
        }

        public static TResult SafeInvoke<T, TResult>(this T target, Func<T, TResult> call) where T : ISynchronizeInvoke
        {
            // From a thread other than the target's, Invoke blocks until the call has run on the
            // owning thread and returns its result; otherwise the call runs inline.
            if (target.InvokeRequired)
            {
                return (TResult)target.Invoke(call, new object[] { target });
            }
            return call(target);
        }

        public static void SafeInvokeV<T>(this T target, Action<T> call)
        {
            // Accepts any T; a target that is not an ISynchronizeInvoke runs the action on the
            // current thread.
            var invoker = target as ISynchronizeInvoke;
            if (invoker != null && invoker.InvokeRequired)
            {
                invoker.Invoke(call, new object[] { target });
                return;
            }
            call(target);
        }

        /// <summary>
        /// The profile's break times (BreakTime1..9, each "HH:mm-HH:mm") for today.
        /// </summary>
        public static List<BreakTime> ParseBreakTimes(this MFProfile profile)
        {
            var list = new List<BreakTime>();
            if (profile == null)
            {
                return list;
            }
            // The slots are read in order, BreakTime1 through BreakTime9, and blank ones are
            // skipped.
            var texts = new[] { profile.BreakTime1, profile.BreakTime2, profile.BreakTime3, profile.BreakTime4, profile.BreakTime5,
                                profile.BreakTime6, profile.BreakTime7, profile.BreakTime8, profile.BreakTime9 };
            foreach (var text in texts.Where(t => !string.IsNullOrWhiteSpace(t)))
            {
                var parts = text.Split('-');
                TimeSpan begin, end;
                // An entry without exactly one '-' or with an unreadable time is dropped without
                // notice; for example, "12:00-12:30" gives a break beginning at 432000000000
                // ticks.
                if (parts.Length == 2 && TimeSpan.TryParse(parts[0].Trim(), out begin) && TimeSpan.TryParse(parts[1].Trim(), out end))
                {
                    // Begin and End are TimeSpan ticks of the time of day, not DateTime ticks;
                    // Date supplies the day.
                    list.Add(new BreakTime { Date = DateTime.Today, Begin = begin.Ticks, End = end.Ticks });
                }
            }
            return list;
        }

        /// <summary>
        /// Puts the pallet type in front of a scanned pallet number that lacks it.
        /// </summary>
        public static string AddType2PalletID(string palletID, PalletInfoSet pallet)
        {
            var type = pallet == null ? string.Empty : pallet.PalletType.NullToEmptyString();
            var id = palletID.NullToEmptyString();
            // With type "P", both "123" and "P123" give "P123". With no pallet or an empty type,
            // the ID is returned unchanged, and null becomes empty.
            return id.StartsWith(type) ? id : type + id;
        }
    }
}
