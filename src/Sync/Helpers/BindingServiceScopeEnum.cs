namespace Evtetro.WMS.Sync.Helpers
{
    /// <summary>
    /// This is a separate type from Evtetro.WMS.Desktop.BindingServiceScopeEnum. Convert between
    /// them by value.
    /// </summary>
    public enum BindingServiceScopeEnum
    {
        Code,
        Details,
        Optional2,
        Optional3
    }
}
