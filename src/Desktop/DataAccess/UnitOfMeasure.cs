using Evtetro.Common;
using System;
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class UnitOfMeasure
    {
        public enum Type
        {
            /// <summary>
            /// The standard unit of measure to track inventory
            /// </summary>
            Standard = 0,
            /// <summary>
            /// The standard unit of measure to sell the item
            /// </summary>
            Sales = 1,
            /// <summary>
            /// The standard unit of measure to purchase the item
            /// </summary>
            Purchase = 2
        }

        /// <summary>
        /// All factors start at one, so an unset factor leaves a quantity unchanged when
        /// multiplied.
        /// </summary>
        private decimal _displayConversion = decimal.One;
        private decimal _populateConversion = decimal.One;
        private decimal _conversionFactor = decimal.One;

        public string UOM { get; set; }
        public decimal ConversionFactor
        {
            get { return _conversionFactor; }
            set { _conversionFactor = value; }
        }
        public virtual Type UOMType { get; set; }

        /// <summary>
        /// With ShowTrueUOM off this always returns 1, whatever was set. The setting is read on
        /// every get, so changing it takes effect without setting the value again.
        /// </summary>
        public virtual decimal DisplayConversion
        {
            get {
                if (Evtetro.Common.GlobalProgramSettings.Settings.Default.ShowTrueUOM)
                    return _displayConversion;
                return 1; }

            set { _displayConversion = value; }
        }

        public virtual decimal PopulateConversion
        {
            get { return _populateConversion; }
            set { _populateConversion = value; }
        }
    }
}
