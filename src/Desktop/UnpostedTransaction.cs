namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>A row of Populate/GetUnPostedTransaction: a collected transaction not yet posted.</summary>
    public class UnpostedTransaction
    {
    }
}
