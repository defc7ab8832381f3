namespace Evtetro.WMS.Desktop.DataAccess
{
    /// <summary>
    /// The module a batch setting belongs to.
    /// </summary>
    public class ModuleCode
    {
    }
}
