/*
 * Holds pallet and manufacturing-assignment settings, with defaults set by the constructor and one
 * flag derived from MfgAssign.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class PalletSetup
    {
        #region Constructor
        public PalletSetup()
        {
            PalletOn = false;
            PalletLength = 0;
            PalletType = string.Empty;

        } 
        #endregion
        #region Getter Setters
        bool p_PalletOn;
        public bool PalletOn
        {
            get
            {
                return p_PalletOn;
            }
            set
            {
                p_PalletOn = value;
            }
        }
        /// <summary>
        /// As a byte it ranges from 0 to 255, and the constructor starts it at 0.
        /// </summary>
        public byte PalletLength { get; set; }

        public string PalletType { get; set; }

        public virtual string OnlyBinLocation { get; set; }

        public string MfgAssign { get; set; }

        /// <summary>
        /// True only when MfgAssign is exactly "I" or "W", compared case-sensitively. A null value
        /// is first passed through NullToEmptyString.
        /// </summary>
        public bool SkipComponentCollection
        {
            get
            {
                return this.MfgAssign.NullToEmptyString() == "I" || this.MfgAssign.NullToEmptyString() == "W";
            }
        }

        public virtual string EnableExpVendor { get; set; }
        #endregion

    }
}
