/*
 * Holds the result of a data call: one slot for each of several value types (bool, integers,
 * decimal, string, byte, date), plus an ID, error text, a reason, an execution time string and a
 * Keys object. Each property just reads and writes its backing field, with no checks and no link
 * between slots. Numeric slots start at -1, except the byte, which starts at 0; strings start
 * empty and the date starts at today.
 */
using System;

namespace Evtetro.WMS.Desktop.DataAccess
{
    public class ResponseSet:IErrorDescription
    {

        #region Members

        private bool _booleanValue = false;
        private int _intValue = -1;
        /// <summary>
        /// Byte is unsigned, so this slot starts at 0 rather than the -1 used by the other integer
        /// slots.
        /// </summary>
        private byte _byteValue = 0;
        private short _int16Value = -1;
        private long _int64Value = -1;
        private decimal _decimalValue = -1;
        private string _stringValue = string.Empty;
        private string _errorDescription = string.Empty;
        /// <summary>
        /// Has no initializer, so Reason is null until set, while ErrorDescription starts as an
        /// empty string.
        /// </summary>
        private string _reason;
        /// <summary>
        /// The execution time is kept as text, not as a number or TimeSpan.
        /// </summary>
        private string _executeTime = "";
        /// <summary>
        /// DateTime.Today is read when each instance is created and gives that local date at
        /// midnight.
        /// </summary>
        private DateTime  p_datetimeValue = DateTime.Today;
        #endregion


        public ResponseSet()
        {
            // Creating Keys here means a new instance never starts with null Keys, though the
            // setter can still assign null.
            Keys = new LastRecordedKeys();
        }

        #region Properties

        public bool BooleanValue
        {
            get { return _booleanValue; }
            set { _booleanValue = value; }
        }

        public int Int32Value
        {
            get { return _intValue; }
            set { _intValue = value; }
        }

        public short Int16Value
        {
            get { return _int16Value; }
            set { _int16Value = value; }
        }

        public Int64 Int64Value
        {
            get { return _int64Value; }
            set { _int64Value = value; }
        }

        public Decimal DecimalValue
        {
            get { return _decimalValue; }
            set { _decimalValue = value; }
        }

        public string StringValue
        {
            get { return _stringValue; }
            set { _stringValue = value; }
        }

        public string ErrorDescription
        {
            get { return _errorDescription; }
            set { _errorDescription = value; }
        }

        public string ExecuteTime
        {
            get { return _executeTime; }
            set { _executeTime = value; }
        }

        public Byte ByteValue
        {
            get { return _byteValue; }
            set { _byteValue = value; }
        }

        public DateTime DateTimeValue
        {
            get { return p_datetimeValue; }
            set { p_datetimeValue = value; }
        }

        /// <summary>
        /// ID has no initializer, so it starts at 0, unlike Int32Value, which starts at -1.
        /// </summary>
        public Int32 ID { get; set; }

        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public LastRecordedKeys Keys { get; set; }

        #endregion

    }
}
