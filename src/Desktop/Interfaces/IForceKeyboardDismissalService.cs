/*
 * Platform hook that closes the on-screen keyboard on demand.
 */
namespace Evtetro.WMS.Desktop.Interfaces
{
    public interface IForceKeyboardDismissalService
    {
        void DismissKeyboard();
    }
}
