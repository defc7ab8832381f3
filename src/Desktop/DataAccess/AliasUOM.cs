
/*
 * Holds an alternate unit-of-measure description paired with its quantity, as a plain settable
 * data object.
 */
namespace Evtetro.WMS.Desktop.DataAccess
{
    public class AliasUOM
    {
        #region properties

        public string AliasDescription { get; set; }

        public decimal AliasQty { get; set; }
        #endregion

        #region Constructor
        public AliasUOM()
        { }

        #endregion
    }
}
