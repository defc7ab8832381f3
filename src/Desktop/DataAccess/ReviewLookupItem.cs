namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// One line of a review list.
    /// </summary>
    public class ReviewLookupItem
    {
    }
}
