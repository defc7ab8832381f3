/*
 * Works out the last serial number of a run from a starting serial and a quantity, keeping any
 * letters and the zero-padded width of the digits. Setting StartingSerial splits the text into a
 * digit run and letters and stores the number minus one. Setting Quantity or RangeIsThePrefix then
 * recomputes, so the ending number is the stored number plus the quantity. For example, start
 * "AB0042" with quantity 3 gives "AB0044", the third serial when the start is counted. Set
 * RangeIsThePrefix after StartingSerial, because StartingSerial usually reassigns that flag.
 */
using System.Linq;

namespace Evtetro.WMS.Desktop.Classes
{
    public class RangeOfSerialNumbers
    {
        private string _serialAlpha = string.Empty;
        /// <summary>
        /// Holds one less than the first number, so adding the quantity lands on the last serial
        /// rather than one past it.
        /// </summary>
        private long _serialNumber;
        private string _start = string.Empty;
        private bool _serialZeroFilled;
        /// <summary>
        /// Pad width for the numeric part, taken from the digit run's length when that run starts
        /// with "0"; at 0 the "D0" format adds no padding.
        /// </summary>
        private int _serialZeroLength;
        private string _end = string.Empty;
        private long _qty;
        private string _numericPart = string.Empty;
        private string _alphaPart = string.Empty;

        /// <summary>
        /// True when the digits come before the letters, as in "0100XY"; it sets the order in which
        /// ComputeEndSerial joins the two parts.
        /// </summary>
        private bool _numbersAreThePrefix;

        public bool RangeIsThePrefix
        {
            get { return _numbersAreThePrefix; }
            set
            {
                _numbersAreThePrefix = value;
                ComputeEndSerial();
            }
        }

        /// <summary>
        /// Starting Serial Number
        /// </summary>
        public string StartingSerial
        {
            get { return _start; }
            set
            {
                int alphaIndex = _start.Length;
                int numberIndex = 0;
                _start = value;
                var serialNumbers = string.Empty;
                // A plain number without a leading zero needs no split: the whole value is the
                // counter, so "500" stores 499.
                if (_start.IsNumber() && !_start.StartsWith("0"))
                {
                    _serialNumber = _start.ToInt64() - 1;
                }
                else
                {
                    // Finds the first non-digit, which ends the numeric prefix when the serial
                    // starts with digits.
                    for (var i = 0; i < _start.Length; i++)
                    {
                        if (!_start.Substring(i, 1).IsNumber())
                        {
                            alphaIndex = i;
                            break;
                        }
                    }

                    // Finds the last non-digit, so everything after it is the numeric suffix when
                    // the serial ends with digits.
                    for (var i = _start.Length - 1; i >= 0; i--)
                    {
                        if (!_start.Substring(i, 1).IsNumber())
                        {
                            numberIndex = i;
                            break;
                        }
                    }

                    // The serial ends in a digit, so the trailing digit run is the counter and the
                    // rest is kept as letters. For example, "AB0042" gives letters "AB", digits
                    // "0042" and a stored 41.
                    if (_start.Substring(_start.Length - 1, 1).IsNumber())
                    {
                        // Serial followed by numbers
                        if (_start.StartsWith("0") && _start.IsNumber())
                        {
                            // An all-digit value with a leading zero lands here and is used whole,
                            // so its zeros set the pad width.
                            serialNumbers = _start;
                            _serialAlpha = string.Empty;
                        }
                        else
                        {
                            serialNumbers = _start.Substring(numberIndex + 1);
                            _serialAlpha = _start.Substring(0, numberIndex + 1);
                        }
                        _serialNumber = serialNumbers.ToInt64() - 1;
                        _numbersAreThePrefix = false;
                    }
                    else if (_start.Substring(0, 1).IsNumber())
                    {
                        // Serial is prefixed by numbers
                        serialNumbers = _start.Substring(0, alphaIndex);
                        // The serial starts with digits and ends with a letter: "0100XY" stores 99
                        // with letters "XY" and sets the prefix flag.
                        _serialNumber = serialNumbers.ToInt64() - 1;
                        _serialAlpha = _start.Substring(alphaIndex);
                        _numbersAreThePrefix = true;
                    }
                    // A serial that both starts and ends with a non-digit matches neither branch
                    // above, so serialNumbers is still empty and this flag becomes false.
                    _serialZeroFilled = serialNumbers.Any() && serialNumbers.StartsWith("0");
                    if (_serialZeroFilled)
                    {
                        // Figure the length of the serial numbers.
                        _serialZeroLength = serialNumbers.Length;
                    }
                }
                ComputeEndSerial();
            }
        }

        private void ComputeEndSerial()
        {
            // An empty start clears the end even when a quantity is set.
            if (string.IsNullOrEmpty(_start))
            {
                _end = string.Empty;
            }
            else if (_qty > 0)
            {
                // A zero or negative quantity skips this block, so EndingSerial, NumericPart and
                // AlphaPart keep their last values. Example: stored 41, quantity 3 and width 4
                // give 44, formatted "D4" as "0044"; "AB0999" with quantity 2 gives "1000", wider
                // than the pad.
                string numericPart = (_serialNumber + _qty).ToString("D" + _serialZeroLength.ToString());
                // Prefix order gives "0101XY"; suffix order gives "AB0044".
                string headSerial = _numbersAreThePrefix ? numericPart : _serialAlpha;
                string tailSerial = _numbersAreThePrefix ? _serialAlpha : numericPart;
                _end = string.Format("{0}{1}", headSerial, tailSerial);

                _alphaPart = _serialAlpha;
                _numericPart = numericPart;
            }
        }

        /// <summary>
        /// Set only by ComputeEndSerial, so it stays empty until a start and a positive quantity
        /// are both set.
        /// </summary>
        public string NumericPart
        {
            get { return _numericPart; }
        }

        public string AlphaPart
        {
            get { return _alphaPart; }
        }

        public long Quantity
        {
            get { return _qty; }
            set
            {
                _qty = value;
                ComputeEndSerial();
            }
        }

        /// <summary>
        /// A value that fails to parse leaves value at 0, which sets Quantity to 0 and leaves the
        /// ending serial unchanged.
        /// </summary>
        public void SetQuantity(string svalue)
        {
            long value;
            long.TryParse(svalue, out value);
            this.Quantity = value;
        }

        public string EndingSerial
        {
            get { return _end; }
        }
    }
}
