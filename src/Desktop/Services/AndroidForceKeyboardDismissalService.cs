/*
 * Hides the Android soft keyboard for whichever view currently has focus in the Xamarin.Forms
 * activity. The assembly-level Dependency attribute registers it with DependencyService, so shared
 * code can call it through IForceKeyboardDismissalService. Each step does nothing further when the
 * application context, the Forms context, the focused view or its window token is missing.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Evtetro.WMS.Desktop.Interfaces;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Evtetro.WMS.Desktop.Services.AndroidForceKeyboardDismissalService))]
namespace Evtetro.WMS.Desktop.Services
{
    public class AndroidForceKeyboardDismissalService : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            if (Android.App.Application.Context != null)
            {
                InputMethodManager imm = InputMethodManager.FromContext(Android.App.Application.Context);
                if (Xamarin.Forms.Forms.Context != null)
                {
                    Android.App.Activity activity = ((Android.App.Activity)Xamarin.Forms.Forms.Context);
                    if (activity == null)
                        activity = ((MainActivity)Xamarin.Forms.Forms.Context);

                    if (activity != null)
                    {
                        if (activity.CurrentFocus != null)
                        {
                            // HideSoftInputFromWindow needs the window token of the focused view,
                            // so nothing is hidden when no view has focus.
                            var token = activity.CurrentFocus.WindowToken;
                            if (token != null)
                            {
                                // Passing HideSoftInputFlags.None sets no restriction such as
                                // implicit-only, so the keyboard is hidden however it was opened.
                                imm.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                            }
                        }
                    }
                }
            }
        }
    }
}
