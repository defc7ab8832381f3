/*
 * Splits a scanned GS1-style barcode into application-identifier values, using "~" as the group
 * separator. The constructor fills a fixed table of 13 identifiers and parses at once. Parse walks
 * the string, matching each identifier by its 2- or 3-character prefix, and GetElementString cuts
 * out either a fixed-length value or a separator-terminated value. Properties then read values
 * back from the table. A failed element clears every value, and an unknown prefix stops parsing
 * but keeps the values read so far.
 */
using System;
using Evtetro.Common;
using System.Collections.Generic;

namespace Evtetro.WMS.Desktop
{
    public class GS1Barcode
    {
        private string _UnparsedValue;
        private List<ApplicationIdentifier> _AIList;
        /// <summary>
        /// The separator character that ends variable-length values and may lead the scan.
        /// </summary>
        public string FNC1 { get { return "~"; } }
        /// <summary>
        /// True when an item code (identifier 01, or 241 as fallback) or an additional id (240) was
        /// found.
        /// </summary>
        public bool ParseStatusOK
        {
            get
            {
                return !ItemCode.IsNullOrEmpty() || !AdditionalId.IsNullOrEmpty();
            }
        }
        /// <summary>
        /// Each lookup relies on the identifier being in the table built by the constructor.
        /// Identifiers that were not parsed read as empty strings.
        /// </summary>
        public string AdditionalId { get { return _AIList.Find(a => a.AI.Equals("240")).Value.NullToEmptyString(); } }
        public string CustomerPartId { get { return _AIList.Find(a => a.AI.Equals("241")).Value.NullToEmptyString(); } }
        public virtual string LotCode { get { return _AIList.Find(a => a.AI.Equals("10")).Value.NullToEmptyString(); } }
        public string SerialNo { get { return _AIList.Find(a => a.AI.Equals("21")).Value.NullToEmptyString(); } }
        /// <summary>
        /// Returns 0 when identifier 30 is absent or not a number.
        /// </summary>
        public virtual decimal Quantity
        {
            get
            {
                decimal returnValue = default(decimal);
                decimal.TryParse(_AIList.Find(a => a.AI.Equals("30")).Value, out returnValue);
                return returnValue;
            }
        }
        /// <summary>
        /// Prefers identifier 01 and falls back to the customer part number (241) when 01 is empty.
        /// </summary>
        public virtual string ItemCode
        {
            get
            {
                string returnValue = _AIList.Find(a => a.AI.Equals("01")).Value;
                if (returnValue.IsNullOrEmpty())
                {
                    returnValue = CustomerPartId;
                }
                return returnValue.NullToEmptyString();
            }
        }
        public virtual string GTIN
        {
            get
            {
                return ItemCode;
            }
        }
        public string ProdDate { get { return _AIList.Find(a => a.AI.Equals("11")).Value.NullToEmptyString(); } }
        public string ExpDate { get { return _AIList.Find(a => a.AI.Equals("17")).Value.NullToEmptyString(); } }
        public string RelabelDate { get { return _AIList.Find(a => a.AI.Equals("91")).Value.NullToEmptyString(); } }
        /// <summary>
        /// The first digit of the value is the number of decimal places. The value "2001250" gives
        /// 2 places and "001250", so 1250 / 10^2 = 12.50. A non-numeric or missing value gives 0.
        /// </summary>
        public decimal WeightKg
        {
            get
            {
                decimal returnValue = default(decimal);
                ApplicationIdentifier ai = _AIList.Find(a => a.AI.Equals("310"));
                if (ai.Value.IsNumber())
                {
                    int decimalPoints = ai.Value.Substring(0, 1).ToInt();
                    if (decimal.TryParse(ai.Value.Remove(0, 1), out returnValue))
                    {
                        returnValue = returnValue / Convert.ToDecimal(Math.Pow(10, decimalPoints));
                    }
                }
                return returnValue;
            }
        }
        /// <summary>
        /// Same decoding as WeightKg, applied to identifier 320.
        /// </summary>
        public decimal WeightLb
        {
            get
            {
                decimal returnValue = default(decimal);
                ApplicationIdentifier ai = _AIList.Find(a => a.AI.Equals("320"));
                if (ai.Value.IsNumber())
                {
                    int decimalPoints = ai.Value.Substring(0, 1).ToInt();
                    if (decimal.TryParse(ai.Value.Remove(0, 1), out returnValue))
                    {
                        returnValue = returnValue / Convert.ToDecimal(Math.Pow(10, decimalPoints));
                    }
                }
                return returnValue;
            }
        }
        /// <summary>
        /// The scan is trimmed before parsing. All values start null until Parse fills them.
        /// </summary>
        public GS1Barcode(string scanValue)
        {
            _UnparsedValue = scanValue.Trim();
            _AIList = new List<ApplicationIdentifier>();
            // Fixed-length identifiers have FNC1Required false and take exactly MaxLength
            // characters. The others run to the next separator, up to MaxLength.
            _AIList.Add(new ApplicationIdentifier { AI = "00", DataTitle = "SSCC", FNC1Required = false, MaxLength = 18 });
            _AIList.Add(new ApplicationIdentifier { AI = "01", DataTitle = "GTIN", FNC1Required = false, MaxLength = 14 });
            _AIList.Add(new ApplicationIdentifier { AI = "02", DataTitle = "CONTENT", FNC1Required = false, MaxLength = 14 });
            _AIList.Add(new ApplicationIdentifier { AI = "10", DataTitle = "BATCH/LOT", FNC1Required = true, MaxLength = 20 });
            _AIList.Add(new ApplicationIdentifier { AI = "11", DataTitle = "PRODDATE", FNC1Required = false, MaxLength = 6 });
            _AIList.Add(new ApplicationIdentifier { AI = "17", DataTitle = "EXPIRY", FNC1Required = false, MaxLength = 6 });
            _AIList.Add(new ApplicationIdentifier { AI = "21", DataTitle = "SERIAL", FNC1Required = true, MaxLength = 20 });
            _AIList.Add(new ApplicationIdentifier { AI = "30", DataTitle = "VARCOUNT", FNC1Required = true, MaxLength = 8 });
            _AIList.Add(new ApplicationIdentifier { AI = "91", DataTitle = "INTERNAL", FNC1Required = true, MaxLength = 30 });
            _AIList.Add(new ApplicationIdentifier { AI = "240", DataTitle = "ADDITIONALID", FNC1Required = true, MaxLength = 30 });
            _AIList.Add(new ApplicationIdentifier { AI = "241", DataTitle = "CUSTPARTNO", FNC1Required = true, MaxLength = 30 });
            _AIList.Add(new ApplicationIdentifier { AI = "310", DataTitle = "PRODUCTNETWEIGHTKG", FNC1Required = false, MaxLength = 7 });
            _AIList.Add(new ApplicationIdentifier { AI = "320", DataTitle = "PRODUCTNETWEIGHTLB", FNC1Required = false, MaxLength = 7 });
            Parse(_UnparsedValue);
        }
        /// <summary>
        /// For example, "011234567890123410ABC" yields 01 = "12345678901234" (14 fixed characters)
        /// and then 10 = "ABC", which runs to the end because there is no separator. Errors are
        /// logged rather than thrown.
        /// </summary>
        private void Parse(string barcode)
        {
            try
            {
                if (barcode.Length < 2)
                    return;
                // Leading separators are dropped so that the first characters are an identifier.
                while (barcode.Substring(0, 1) == FNC1)
                    barcode = barcode.Remove(0, 1);
                bool success = false;
                while(!barcode.Equals(string.Empty))
                {
                    // Prefixes are tried shortest first: 2 characters, then 3, then 4. On a string
                    // shorter than the prefix, the whole remainder is tried instead.
                    string strAI = barcode;
                    if (barcode.Length >= 2)
                        strAI = barcode.Substring(0, 2);
                    ApplicationIdentifier ai = _AIList.Find(a => a.AI.Equals(strAI));
                    if (ai != null)
                    { 
                        success = GetElementString(ref ai, ref barcode);
                    }
                    else
                    {
                        if (barcode.Length >= 3)
                            strAI = barcode.Substring(0, 3);
                        ai = _AIList.Find(a => a.AI.Equals(strAI));
                        if (ai != null)
                        {
                            success = GetElementString(ref ai, ref barcode);
                        }
                        else
                        {
                            if (barcode.Length >= 4)
                                strAI = barcode.Substring(0, 4);
                            ai = _AIList.Find(a => a.AI.Equals(strAI));
                            // No identifier matched at any length, so parsing stops and keeps the
                            // values already read.
                            if (ai == null)
                                break;
                            success = GetElementString(ref ai, ref barcode);
                        }
                    }
                    if (!success)
                    {
                        // One bad element invalidates the whole scan, so every value is cleared,
                        // not just the failing one.
                        _AIList.ForEach(a => a.Value = string.Empty);
                        break;
                    }
                }
            }
            catch (Exception m)
            {
                LogWriterClass.WriteErrorLog(nameof(GS1Barcode) + "." + nameof(GS1Barcode.Parse), m, "None");
            }
        }
        /// <summary>
        /// Consumes the identifier and its value from the front of processedBarcode, storing the
        /// value on appIdent. Returns false if the value is longer than MaxLength or if an
        /// exception occurs, for example a fixed-length value that is too short.
        /// </summary>
        private bool GetElementString(ref ApplicationIdentifier appIdent, ref string processedBarcode)
        {
            bool success = false;
            try
            {
                processedBarcode = processedBarcode.Remove(0, appIdent.AI.Length);
                if (appIdent.FNC1Required)
                {
                    // A variable-length value ends at the next separator, which is consumed along
                    // with it. With no separator, the value takes the rest of the string.
                    int indOfFNC1 = processedBarcode.IndexOf(FNC1, 0);
                    if (indOfFNC1 <= 0)
                        appIdent.Value = processedBarcode;
                    else
                        appIdent.Value = processedBarcode.Substring(0, indOfFNC1);
                    processedBarcode = processedBarcode.Remove(0, indOfFNC1 <= 0 ? appIdent.Value.Length : appIdent.Value.Length + 1);
                }
                else
                {
                    // Takes exactly MaxLength characters and skips one separator if it follows.
                    appIdent.Value = processedBarcode.Substring(0, appIdent.MaxLength);
                    processedBarcode = processedBarcode.Remove(0, appIdent.Value.Length);
                    if (processedBarcode.StartsWith(FNC1))
                        processedBarcode = processedBarcode.Remove(0, FNC1.Length);
                }
                // A variable-length value longer than its maximum, such as a 25-character lot
                // code, fails here and makes Parse clear all values.
                success = appIdent.Value.Length <= appIdent.MaxLength;
            }
            catch (Exception m)
            {
                LogWriterClass.WriteErrorLog(nameof(GS1Barcode) + "." + nameof(GS1Barcode.GetElementString), m, "None");
            }
            return success;
        }
    }
    /// <summary>
    /// One row of the identifier table: its prefix, title, how its value ends, its length limit,
    /// and the parsed value.
    /// </summary>
    public class ApplicationIdentifier
    {
        public string AI { get; set; }
        public string DataTitle { get; set; }
        public bool FNC1Required { get; set; }
        public int MaxLength { get; set; }
        public string Value { get; set; }
    }
}
