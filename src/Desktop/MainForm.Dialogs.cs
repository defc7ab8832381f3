/*
 * Handles the main page's modal interaction: lookup pages, message boxes, option sheets and text
 * prompts, plus toolbar icon switching, closing the current page or application, and refreshing
 * one field's input panel. Lookups push a page and await a TaskCompletionSource that the page
 * completes. Message and option dialogs branch on Device.RuntimePlatform: Android goes through
 * SafeInvoke with the page, and iOS calls the page or the resolved dialog service directly. The
 * returned button text is then mapped to a DialogResult. While a dialog is up, the shared
 * isMessageShowing flag is true. After lookups close, focus goes back to
 * DesktopClient.CurrentApplication.CurrentField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Evtetro.WMS.Desktop.Services;
using System.ComponentModel;
using Acr.UserDialogs;
using XLabs.Ioc;
using Evtetro.WMS.Desktop.Controls;
using XLabs.Platform.Services;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Desktop.Properties;
using Evtetro.Common;
using System.Reflection;

namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        /// <summary>
        /// Pushes the lookup page and waits until a result is set on mb.tsc, so the returned task
        /// stays pending for as long as the page leaves that source uncompleted. Returns the chosen
        /// item cast to T, or null when the result is null.
        /// </summary>
        async Task<dynamic> ShowDynamicLookupAsync<T, K>(LookupForm mb, string caption, string msg, IEnumerable<T> dataSource, IEnumerable<K> dataSourcePrimary, IEnumerable<K> dataSourceSecondary, object optionalParam1 = null, object optionalParam2 = null, object optionalParam3 = null)
        {
            // RunContinuationsAsynchronously keeps the code after the await below from running
            // inline inside whichever handler calls SetResult on the page, so that handler
            // finishes first.
            TaskCompletionSource<LookupForm.LookupResult> t = new TaskCompletionSource<LookupForm.LookupResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The source is handed over before the push, so the page can complete it as soon as it
            // is shown.
            mb.tsc = t;

            await Navigation.PushAsync(mb);

            if(mb.ToolbarItems.Any()) {
                // Only an item whose Text is exactly "Send" is wired; the match is case-sensitive,
                // and pages without it get no extra handler.
                var tb = mb.ToolbarItems.FirstOrDefault(t1 => t1.Text == "Send");

                if(tb != null) {

                    tb.Clicked += (object sender, EventArgs e) => {

                        // The source is checked on each click, so an empty source (FirstOrDefault
                        // gives null for reference items) makes Send do nothing.
                        if (dataSource.FirstOrDefault() != null)
                        {
                            mb.SendButtonPressed();
                        }

                    };
                }

            }

            // Execution resumes here only after the lookup page completes the task source.
            LookupForm.LookupResult result = await t.Task;

            if (result != null)
            {
                // A press reported as "cancel" (exact lowercase) still returns whatever
                // SelectedItem holds; it additionally reactivates input on the current field
                // first.
                if (result.PressedButton == "cancel" && DesktopClient.CurrentApplication.CurrentField != null)
                {
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField);
                }

                // The cast is a plain C# cast: a null SelectedItem yields null, and an object of
                // another type throws InvalidCastException.
                return (T)result.SelectedItem;
            }
            else
            {
                // A null result returns null, after moving input back to the current field if
                // there is one.
                if(DesktopClient.CurrentApplication.CurrentField != null)
                    DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField);
            }

            return null;
        }

        /// <summary>
        /// Builds a work-ticket lookup over a binding service. Search text is written into the
        /// service's FilterText, and each row that appears is passed to ShouldLoadMore. The method
        /// then waits in ShowDynamicLookupAsync for the picked WorkTicketLookupMicro, or null.
        /// </summary>
        public async Task<WorkTicketLookupMicro> ShowBoundWorkTicketLookup(string caption, WorkTicketBindingService dataSource)
        {
            // Both lists stay null and go to ShowDynamicLookupAsync as they are.
            SortableBindingList<WorkTicketLookupMicro> dataSourcePrimary = null;
            SortableBindingList<WorkTicketLookupMicro> dataSourceSecondary = null;
            LookupItemForm lb = new LookupItemForm(Navigation);

            var control = lb.DataLayout;

            control.HasUnevenRows = true;

            DataTemplate dt = new DataTemplate(typeof(LookupCell));

            // The binding paths name properties of each WorkTicketLookupMicro in dataSource.Items.
            dt.SetBinding(LookupCell.HeaderProperty, "WorkTicket");
            dt.SetBinding(LookupCell.DetailProperty, "Details");

            lb.SearchBarMain = "WorkTicket";
            lb.SearchBarDetails = "Details";
            control.ItemTemplate = dt;
            control.ItemsSource = dataSource.Items;

            if (lb.SearchBar != null)
            {
                // Both pressing search and every text change write the bar's text to FilterText,
                // so filtering follows each keystroke as well as the button.
                lb.SearchBar.SearchButtonPressed += delegate
                {
                    dataSource.FilterText = lb.SearchBar.Text;
                };

                lb.SearchBar.TextChanged += (sender, e) =>
                {
                    dataSource.FilterText = lb.SearchBar.Text;
                };
            }

            // Fires per row as it comes into view, and gives the service that row; rows of any
            // other type are skipped by the as-cast.
            control.ItemAppearing += (sender, e) =>
            {
                var item = e.Item as WorkTicketLookupMicro;

                if (item != null)
                    dataSource.ShouldLoadMore(item);
            };

            // Items is both the data source and the list the Send button checks for a first
            // non-null entry.
            dynamic returnedData = await ShowDynamicLookupAsync<WorkTicketLookupMicro, WorkTicketLookupMicro>(lb, caption, string.Empty, dataSource.Items, dataSourcePrimary, dataSourceSecondary);
            return (WorkTicketLookupMicro)returnedData;
        }

        /// <summary>
        /// Awaits ShowMessageBox with the same arguments and returns its result unchanged.
        /// </summary>
        public async Task<DialogResult> ShowMessageBoxAsync(string caption, string msg, bool yesno = false, bool refocus = true, bool cancel = false, string text1 = "", string text2 = "")
        {
            return await ShowMessageBox(caption, msg, yesno, refocus, cancel, text1, text2);
        }

        /// <summary>
        /// Picks one of three dialogs from the flags. OK-only applies when yesno is false and text1
        /// is empty. Cancel/Yes/No applies when cancel is true. Otherwise a two-button confirm is
        /// shown, labelled text1/text2, or Yes/No when they are empty. The caption and message are
        /// spoken first, and the method always ends by clearing isMessageShowing and calling
        /// UnlockScreen.
        /// </summary>
        public async Task<DialogResult> ShowMessageBox(string caption, string msg, bool yesno = false, bool refocus = true, bool cancel = false, string text1 = "", string text2 = "")
        {
            try
            {
                // The loading overlay is hidden on the main thread before any dialog appears;
                // exceptions thrown by this call are swallowed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Resolver.Resolve<IUserDialogs>().HideLoading();
                });

            }
            catch { }

            isMessageShowing = true;

            string speakmsg = string.Format("{0} {1}", caption, msg);

            DialogResult result = DialogResult.Cancel;

            // Example: yesno=false, text1="" takes this path even if cancel is true. yesno=false,
            // text1="Proceed", cancel=false skips it and shows a "Proceed"/"No" confirm below.
            if (!yesno && text1.IsNullOrEmpty()) //OK !!!!
            {
                DesktopClient.SpeakText(speakmsg + ", press O K to continue");

                // On a RuntimePlatform other than Android or iOS no alert is shown, but the result
                // is still OK.
                if (Device.RuntimePlatform == "Android")
                {
                   await this.SafeInvoke(d => d.DisplayAlert(caption, msg, "OK"));
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                        await DisplayAlert(caption, msg, "Ok");
                }

                result = DialogResult.OK;
            }
            else if (cancel) //ye/no
            {
                DesktopClient.SpeakText(speakmsg + " Cancel, Yes, or No");

                string resultText = string.Empty;

                if (Device.RuntimePlatform == "Android")
                {
                    // The sheet's buttons are Cancel, Yes and No; the chosen button's text comes
                    // back as a string.
                    resultText = await this.SafeInvoke(d => Resolver.Resolve<IActionSheet>()
                        .UseActionSheet(d,
                                        msg,
                                        null,
                                        "Cancel",
                                       "Yes", "No"));
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        resultText = await DisplayActionSheet(msg,
                                    null,
                                    "Cancel",
                                   "Yes", "No");
                    }
                }

                // Only exact "Yes" and "Cancel" are recognised; any other text, including the
                // initial empty string when no platform branch ran, becomes No.
                if (resultText == "Yes")
                {
                    result = DialogResult.Yes;
                }
                else
                {
                    if (resultText == "Cancel")
                    {
                        result = DialogResult.Cancel;
                    }
                    else
                    {
                        result = DialogResult.No;
                    }
                }
            }
            else
            {

                // Custom labels replace Yes and No, and each falls back separately when empty.
                string yes = text1;
                string no = text2;

                if (text1.IsNullOrEmpty())
                {
                    yes = "Yes";
                }

                if (text2.IsNullOrEmpty())
                {
                    no = "No";
                }

                DesktopClient.SpeakText(string.Format("{0} {1} or {2}", speakmsg, yes, no));

                // DisplayAlert and ConfirmAsync both return true for the accept button, which maps
                // to Yes; any other outcome, or no dialog at all, maps to No.
                bool resultText = false;

                if (Device.RuntimePlatform == "Android")
                {
                    resultText = await this.SafeInvoke(d => d.DisplayAlert(caption, msg, yes, no));
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        resultText = await UserDialogs.Instance.ConfirmAsync(msg, caption, yes, no);
                    }
                }

                if (resultText)
                {
                    result = DialogResult.Yes;
                }
                else
                {
                    result = DialogResult.No;
                }
            }

            // Reached after every branch, so the flag is cleared and the screen unlocked once per
            // call.
            isMessageShowing = false;

            UnlockScreen();
            
            return result;
        }

        /// <summary>
        /// Shows up to four labelled options and maps the picked label to a DialogResult. A label
        /// containing "cancel" in slot two or three is moved out of the option list first. With
        /// opt2 and opt3 both empty it falls back to a single-button alert. Every path clears
        /// isMessageShowing before returning.
        /// </summary>
        public async Task<DialogResult> ShowMessageBoxOption(string caption, string opt1Text, string opt2T, string opt3T, string opt4Text = "")
        {
            string resultText = String.Empty;

            string opt2Text = opt2T;
            string opt3Text = opt3T;

            string cancel = null;

            try
            {
                Resolver.Resolve<IUserDialogs>().HideLoading();
            }
            catch { }

            isMessageShowing = true;

            // Three-or-more-option path; every exit inside it returns, so the code after the outer
            // if/else only runs for the one- and two-option cases.
            if(!string.IsNullOrEmpty(opt3Text))
            {
                // Example: ("Print", "Cancel", "Reprint") becomes cancel="Cancel", opt2="Reprint",
                // opt3=null. The sheet then lists only Print and Reprint, and Reprint later maps
                // to No because opt3 is empty.
                if(opt2Text.NullToEmptyString().ToLower().Contains("cancel"))
                {
                    cancel = opt2Text;
                    opt2Text = opt3Text;
                    opt3Text = null;
                }

                // Runs after the swap above, which leaves opt2 non-empty, so both rewrites never
                // apply together. Example: opt2="", opt3="Cancel" moves "Cancel" into opt2 with
                // cancel still null, so it is listed as an ordinary option.
                if(String.IsNullOrEmpty(opt2Text) && opt3Text.NullToEmptyString().ToLower().Contains("cancel"))
                {
                    cancel = null;
                    opt2Text = opt3Text;
                    opt3Text = null;
                }

                // The Android overload is picked by how many options remain: opt4 set means four
                // buttons, else opt3 set means three, else two.
                if (Device.RuntimePlatform == "Android")
                {
                    if (!string.IsNullOrEmpty(opt4Text))
                    {
                        resultText = await this.SafeInvoke(d => Resolver.Resolve<IActionSheet>()
                            .UseActionSheet(d,
                                            caption,
                                            null,
                                            cancel,
                                            opt1Text,
                                            opt2Text,
                                            opt3Text,
                                            opt4Text));
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(opt3Text))
                        {
                            resultText = await this.SafeInvoke(d => XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                .UseActionSheet(d,
                                                caption,
                                                null,
                                                cancel,
                                                opt1Text,
                                                opt2Text,
                                                opt3Text));
                        }
                        else if (String.IsNullOrEmpty(resultText))
                        {
                            // resultText is still empty here, so this two-option sheet is shown
                            // whenever opt3 is empty and opt4 is not set.
                            resultText = await this.SafeInvoke(d => XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                .UseActionSheet(d,
                                                caption,
                                                null,
                                                cancel,
                                                opt1Text,
                                                opt2Text));
                        }
                    }
                }
                else
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS a trailing option that is exactly "Cancel" (case-sensitive) is
                        // not listed as a button; the literal "Cancel" is passed ahead of the null
                        // argument instead.
                        if (opt3Text == "Cancel")
                        {
                            resultText = await XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                .UseActionSheet(this, caption,
                                                "Cancel",
                                                null,
                                                opt1Text,
                                                opt2Text);
                        }
                        else
                        {
                            if (opt4Text == "Cancel")
                            {
                                resultText = await XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                    .UseActionSheet(this, caption,
                                                    "Cancel",
                                                    null,
                                                    opt1Text,
                                                    opt2Text,
                                                    opt3Text);
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(resultText))
                                {
                                    try
                                    {
                                        // On a tablet a missing cancel label is replaced with
                                        // "Cancel" before the sheet is shown.
                                        if (cancel == null && Device.Idiom == TargetIdiom.Tablet)
                                        {
                                            cancel = "Cancel";

                                        }

                                        if (opt3Text.IsNullOrEmpty())
                                        {
                                            resultText = await XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                                .UseActionSheet(this, caption,
                                                        cancel,
                                                        null,
                                                        opt1Text,
                                                        opt2Text);
                                        }
                                        else
                                        {
                                            if (opt4Text.IsNullOrEmpty())
                                            {
                                                resultText = await XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                                    .UseActionSheet(this, caption,
                                                        cancel,
                                                        null,
                                                        opt1Text,
                                                        opt2Text,
                                                        opt3Text);
                                            }
                                            else
                                            {
                                                resultText = await XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                                                    .UseActionSheet(this, caption,
                                                        cancel,
                                                        null,
                                                        opt1Text,
                                                        opt2Text,
                                                        opt3Text,
                                                        opt4Text);
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception while showing the sheet is treated as a
                                        // Cancel choice.
                                        resultText = "Cancel";
                                    }
                                }
                            }
                        }
                    }
                }

                isMessageShowing = false;

                // Mapping example for ("Pick", "Move", "Drop", "Hold"): Pick gives Yes, Move gives
                // OK (opt3 set), Drop gives Retry (opt4 set), and Hold or a null result gives
                // Cancel. The comparisons use the rearranged opt2/opt3 values.
                if (resultText == null || resultText == "Cancel")
                {
                    return DialogResult.Cancel;
                }
                else
                {
                    if (resultText == opt1Text)
                    {
                        return DialogResult.Yes;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(opt3Text) && resultText == opt2Text)
                        {
                            return DialogResult.OK;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(opt3Text) && resultText == opt2Text)
                            {
                                return DialogResult.No;
                            }
                            else
                            {
                                // An opt3 labelled exactly "No" maps to No, and this check comes
                                // before the Retry check for opt3.
                                if (resultText == "No" && resultText == opt3Text)
                                {
                                    return DialogResult.No;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(opt4Text) && resultText == opt3Text)
                                    {
                                        return DialogResult.Retry;
                                    }
                                    else
                                    {
                                        return DialogResult.Cancel;
                                    }
                                }
                            }

                        }
                    }
                }

            }
            else
            {
                // Two-option path. cancel is always null here, so no separate cancel button is
                // passed; opt1 maps to Yes and any other outcome maps to No.
                if (!string.IsNullOrEmpty(opt2Text))
                {
                    if (Device.RuntimePlatform == "Android")
                    {
                        resultText = await this.SafeInvoke(d => XLabs.Ioc.Resolver.Resolve<IActionSheet>()
                            .UseActionSheet(d,
                                            caption,
                                            null,
                                            cancel,
                                            opt1Text,
                                            opt2Text));
                    }
                    else
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            resultText = await DisplayActionSheet(caption,
                                    null,
                                    null,
                                   opt1Text, opt2Text);
                        }
                    }

                    isMessageShowing = false;

                    if (resultText == opt1Text)
                    {
                        return DialogResult.Yes;
                    }
                    else
                    {
                        return DialogResult.No;
                    }
                }
            }

            // Only reached when opt2 and opt3 are both empty. The alert shows opt1 as the accept
            // button, with a single space as both message and cancel text, and the method returns
            // Yes whichever button closes it.
            if (Device.RuntimePlatform == "Android")
            {
                await this.SafeInvoke(d => d.DisplayAlert(caption, " ", opt1Text, " "));
            }
            else
            {
                if (Device.RuntimePlatform == "iOS")
                    await DisplayAlert(caption, " ", opt1Text, " ");
            }

            isMessageShowing = false;

            return DialogResult.Yes;
        }

        /// <summary>
        /// Swaps the Print action's background between its active and normal images on the current
        /// field. Returns true in every case, including when there is no current application or
        /// field.
        /// </summary>
        public bool SwitchPrintIcon(bool active)
        {
            if (DesktopClient.CurrentApplication == null)
                return true;

            if (DesktopClient.CurrentApplication.CurrentField != null)
            {
                if (DesktopClient.CurrentApplication.CurrentField.Actions.Any(a => a.Name.Equals("Print")))
                {
                    var item = DesktopClient.CurrentApplication.CurrentField.Actions.First(a => a.Name.Contains("Print"));

                    if (item != null)
                        item.Background = active ? Properties.Resources.Tool_Print_active : Properties.Resources.Tool_Print;
                }
            }

            return true;
        }

        /// <summary>
        /// Same icon switch applied to each field in the given list; a null or empty list changes
        /// nothing.
        /// </summary>
        public bool SwitchPrintIcon(bool active, List<Field> fields)
        {
            if (fields != null && fields.Any())
            {
                fields.ForEach(field =>
                {
                    if (field.Actions.Any(a => a.Name.Equals("Print")))
                    {
                        var item = field.Actions.First(a => a.Name.Contains("Print"));

                        if (item != null)
                            item.Background = active ? Properties.Resources.Tool_Print_active : Properties.Resources.Tool_Print;
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// Sets the "Zero Lines" action image on every field of the current application to selected
        /// or normal, then refreshes the view. Nothing happens when there is no application or its
        /// Key is "Login".
        /// </summary>
        public void SetForUseIssZeroQtyLines(bool useIssZeroQtyLines)
        {
            if (DesktopClient.CurrentApplication == null || (DesktopClient.CurrentApplication != null && DesktopClient.CurrentApplication.Key == "Login"))
                return;

            DesktopClient.CurrentApplication.Fields.ForEach(f =>
            {
                // Only the first action per field whose name contains "Zero Lines" is switched,
                // and fields without one are skipped.
                var item = f.Actions.FirstOrDefault(a => a.Name.Contains("Zero Lines"));

                if (item != null)
                    item.Background = useIssZeroQtyLines ? Properties.Resources.Tool_Lines_Selected : Properties.Resources.Tool_Lines;
            });

            // Called with no field name, so only UpdateApplicationViewAsync runs.
            UpdateApplicationView();
        }

        /// <summary>
        /// Returns false for every input.
        /// </summary>
        public bool AssignAcceptButton(string button)
        {
            return false;
        }

        /// <summary>
        /// Top page of DesktopClient.Form's navigation stack, or null when there is no form.
        /// </summary>
        Page CurrentPage
        {
            get
            {
                if (DesktopClient.Form != null)
                    return DesktopClient.Form.Navigation.NavigationStack.Last();

                return null;
            }
        }

        /// <summary>
        /// Shows a password prompt, or else a decimal-number prompt with referenceInput as
        /// placeholder. Returns the typed text when the user confirms, and an empty string
        /// otherwise.
        /// </summary>
        public async Task<string> ShowInputBoxAsync(string caption, string message, string referenceInput, bool isPassword)
        {
            try
            {
                Resolver.Resolve<IUserDialogs>().HideLoading();
            }
            catch { }

            isMessageShowing = true;

            string response = string.Empty;

            if (isPassword)
            {
                // Resolved through XLabs like the other dialog services; isMessageShowing is true
                // only while the prompt is awaited.
                PromptResult r = await Resolver.Resolve<IUserDialogs>().PromptAsync(new PromptConfig().SetTitle(caption).SetPlaceholder("password required").SetInputMode(InputType.Password));

                if (r.Ok)
                {
                    response = r.Text;
                }
            }
            else
            {
                PromptResult r = await Resolver.Resolve<IUserDialogs>().PromptAsync(new PromptConfig().SetTitle(caption).SetPlaceholder(referenceInput).SetInputMode(InputType.DecimalNumber));

                if (r.Ok)
                {
                    response = r.Text;
                }
            }

            isMessageShowing = false;

            return response;
        }


        /// <summary>
        /// Behaves like ShowInputBoxAsync: the same two prompt modes, the same flag handling, and
        /// an empty string on cancel.
        /// </summary>
        public async Task<string> ShowPromptMessageBoxAsync(string caption, string message, string referenceInput, bool isPassword)
        {
            try
            {
                Resolver.Resolve<IUserDialogs>().HideLoading();
            }
            catch { }

            isMessageShowing = true;

            string response = string.Empty;

            if (isPassword)
            {
                PromptResult r = await Resolver.Resolve<IUserDialogs>().PromptAsync(new PromptConfig().SetTitle(caption).SetPlaceholder("password required").SetInputMode(InputType.Password));

                if (r.Ok)
                {
                    response = r.Text;
                }
            }
            else
            {
                PromptResult r = await Resolver.Resolve<IUserDialogs>().PromptAsync(new PromptConfig().SetTitle(caption).SetPlaceholder(referenceInput).SetInputMode(InputType.DecimalNumber));

                if (r.Ok)
                {
                    response = r.Text;
                }
            }

            isMessageShowing = false;

            return response;
        }

        /// <summary>
        /// Closes one level per call. A page above the application or main form is popped and the
        /// method returns. Otherwise the current application is asked whether it may close. The
        /// first call that gets through sets CloseAppConfirmed and returns, and a later call with
        /// the flag already set pops it. After that pop, CurrentApplication.Key decides whether the
        /// launcher home screen is rebuilt or the current application is run again.
        /// </summary>
        public async Task CloseApplication()
        {
            var cp = CurrentPage;

            if (cp != null && !(cp is EvtetroApplication) && !(cp is MainForm))
                {
                    try
                    {
                        // Errors from the pop are ignored, and the method returns either way,
                        // leaving the applications untouched.
                        await DesktopClient.Form.Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    return;
                } 

            if(DesktopClient.AppDeck.Count > 0)
            {
                // True from EvtetroApplicationClosing means the application refused to close;
                // focus goes back to its current field.
                var cancel = await DesktopClient.CurrentApplication.EvtetroApplicationClosing();

                if(cancel)
                {
                    if(DesktopClient.CurrentApplication.CurrentField != null)
                        DesktopClient.ActivateInputFor(DesktopClient.CurrentApplication.CurrentField);

                    return;
                }
                else
                {
                    // This method never clears the flag, so once it is true each later call that
                    // reaches here goes straight on to close.
                    if (!DesktopClient.CloseAppConfirmed)
                    {
                        DesktopClient.CloseAppConfirmed = true;
                        return; 
                    }

                    // Key checks use Contains, so any key with "Review" or "PrintPrepare" in it
                    // triggers the matching helper close before the pop.
                    if (DesktopClient.CurrentApplication.Key.Contains("Review"))
                        DesktopClient.CloseReviewApplication();

                    if(DesktopClient.CurrentApplication.Key.Contains("PrintPrepare"))
                        DesktopClient.ClosePrintApplication();

                    try
                    {
                        await DesktopClient.Form.Navigation.PopAsync();
                    }
                    catch (Exception)
                    {

                    }

                    // Key is read after the pop. "Launcher" leads to the home screen, and any
                    // other key with more than one deck entry reruns that application.
                    if (DesktopClient.CurrentApplication.Key == "Launcher")
                    {
                        UpdateToolbar();

                        // A signed-in user needs a non-empty UserCode and LoginPerformed;
                        // otherwise the header is cleared and the home grid is reset.
                        if (DeviceSettings.CurrentUser != null && !string.IsNullOrEmpty(DeviceSettings.CurrentUser.UserCode) && DesktopClient.LoginPerformed)
                        {
                            UpdateToolbar();

                            ShowHomeAppScreen();
                        }
                        else
                        {
                            DesktopClient.AppHeaderModel.UserId = String.Empty;
                            DesktopClient.AppHeaderModel.CompanyCode = String.Empty;
                            try
                            {
                                // The button grid is removed and emptied, and the button counter
                                // restarts at 0. The background image then goes into column 0, row
                                // 2 and the toolbar into column 0, row 4, and _grid is set to
                                // null. Any exception during this is ignored.
                                if (_grid != null)
                                {
                                    _homeGrid.Children.Remove(_grid);
                                    
                                    _grid.Children.Clear();

                                    _lastButton = 0;

                                }

                                _homeGrid.Children.Add(_backgroundImage, 0, 2);

                                _grid = null;

                                _homeGrid.Children.Add(_toolbar, 0, 4);
                            }
                            catch (Exception)
                            {
                                //ignored
                            }                            
                        }
                    }
                    else
                    {
                        if(DesktopClient.AppDeck.Count > 1)
                        {
                            UpdateToolbar();

                            // Reruns the now-current application by its key through
                            // RunApplication.
                            RunApplication(DesktopClient.CurrentApplication.Key, "", "", true, true);
                        }
                    }
                } 
            }            
        }


        /// <summary>
        /// Hides the "qtyscanned" field while focus sits on a field placed before "Item". Names are
        /// compared case-insensitively, and the field is hidden only when both fields exist.
        /// Example: fields [Location, Item, QtyScanned] with focus on Location (index 0 &lt; 1) set
        /// QtyScanned.Visible to false. A current field missing from the list has index -1, which
        /// also counts as before. Errors are ignored.
        /// </summary>
        private void HideQtyScannedField()
        {
            try
            {

                var currentfieldindex = DesktopClient.CurrentApplication.Fields.IndexOf(DesktopClient.CurrentApplication.CurrentField);
                var itemindex = 1;
                // The single & evaluates both Any checks even when the first is false.
                if(DesktopClient.CurrentApplication.Fields.Any(f => f.Name.ToLower().Equals("item")) & DesktopClient.CurrentApplication.Fields.Any(f => f.Name.ToLower().Equals("qtyscanned")))
                {
                    itemindex = DesktopClient.CurrentApplication.Fields.IndexOf(DesktopClient.CurrentApplication.GetField("Item"));
                    if(currentfieldindex < itemindex)
                    {
                        DesktopClient.CurrentApplication.Fields.First(f => f.Name.ToLower().Equals("qtyscanned")).Visible = false;
                    }
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        /// When a field name is given, copies that field's state onto its InputPanel, then always
        /// awaits UpdateApplicationViewAsync. Being async void, callers cannot await it, and
        /// control returns to them at the first await.
        /// </summary>
        public async void UpdateApplicationView(string fname = "",bool skipFocus = false)
        {
            if (!fname.IsNullOrEmpty())
            {
                try
                {
                    // The field is matched case-insensitively, but the panel StyleId uses fname as
                    // passed: "item" with field "Item" looks for "panelitem".
                    var field = DesktopClient.CurrentApplication.Fields.FirstOrDefault(flds => flds.Name.ToUpper() == fname.ToUpper());

                    if (field != null)
                    {
                        var ip = DesktopClient.CurrentApplication.TableListView.Children.FirstOrDefault(p => p.StyleId == "panel" + fname);

                        if (ip != null)
                        {

                            // Removes null actions and actions without a doAction from the field's
                            // own list, so the Enter and lookup searches below only find runnable
                            // actions.
                            field.Actions.RemoveAll(a => a == null || a.doAction == null);

                            // Holds the doAction of the first action named exactly "Enter", or
                            // null when there is none.
                            var tbProceed = field.Actions.Where(a => a != null).FirstOrDefault(x => x.Name == "Enter") != null ? field.Actions.Where(a => a != null).First(x => x.Name == "Enter").doAction : null;

                            if (!field.ReadOnly)
                            {
                                var panel = ip as InputPanel;
                                panel.IsEnabled = !field.ReadOnly;
                                panel.IsWidePrompt = field.IsWidePrompt;
                                // Text is written while TextField.Handled is held true, and the
                                // saved value is restored afterwards, so the flag is unchanged by
                                // this refresh.
                                var saveHandled = panel.TextField.Handled;
                                panel.TextField.Handled = true;
                                panel.Text = field.Text;
                                panel.TextField.Handled = saveHandled;
                                panel.ReadAsChars = field.ReadAsChars;
                                panel.ReadString = field.ReadString;
                                panel.Label = field.LabelValue;
                                panel.Name = field.Name;
                                // Removing before adding keeps one subscription per handler across
                                // repeated refreshes; removing a handler that was never added does
                                // nothing.
                                panel.GotFocus -= field.TextGotFocus;
                                panel.LostFocus -= field.TextLostFocus;
                                panel.GotFocus += field.TextGotFocus;
                                panel.LostFocus += field.TextLostFocus;
                                panel.TouchAction = field.TouchAction;
                                panel.IsFullWidthTextbox = field.IsFullWidthTextbox;

                                // The Enter command is only set on a panel with no DoAction yet,
                                // and a field TouchAction then replaces DoAction even if one was
                                // just set.
                                if (tbProceed != null && panel.DoAction == null)
                                {
                                    panel.DoAction = new Command(() => DesktopClient.ProceedInput(tbProceed));
                                }

                                if (field.TouchAction != null)
                                {
                                    panel.DoAction = new Command(() =>
                                    {
                                        field.TouchAction();
                                    });
                                }

                                panel.NumericOnly = field.NumericOnly;

                                // Any field name containing "Quantity" (case-sensitive) forces
                                // numeric input, whatever field.NumericOnly says.
                                if (field.Name.Contains("Quantity"))
                                {
                                    panel.NumericOnly = true;
                                }

                                var lookup = field.Actions.FirstOrDefault(a => a.Name.ToLower().Contains("lookup"));

                                // The first action whose name contains "lookup" in any case
                                // becomes LookupAction, but only on a panel without one.
                                if (lookup != null && panel.LookupAction == null)
                                {
                                    panel.LookupAction = new Command(() => lookup.doAction());
                                }

                                field.InputPanelCell = panel;

                            }
                            else
                            {
                                // Read-only branch: ReadOnly is true here, so IsEnabled is always
                                // false. DoAction and LookupAction are cleared and no focus
                                // handlers are attached.
                                var InputPanel = ip as InputPanel;
                                InputPanel.IsEnabled = (!field.ReadOnly && field.Focusable);
                                InputPanel.IsWidePrompt = field.IsWidePrompt;
                                InputPanel.Text = field.Text;
                                if (field.HasSwitch)
                                {
                                    // The switch state is only copied for fields that have a
                                    // switch.
                                    InputPanel.IsSwitched = field.ValueAsBoolean;
                                }
                                InputPanel.Label = field.LabelValue;
                                InputPanel.LookupAction = null;
                                InputPanel.NumericOnly = field.NumericOnly;
                                InputPanel.DoAction = null;
                                InputPanel.ReadAsChars = field.ReadAsChars;
                                InputPanel.ReadString = field.ReadString;
                                InputPanel.TouchAction = field.TouchAction;
                                InputPanel.IsFullWidthTextbox = field.IsFullWidthTextbox;
                                field.InputPanelCell = InputPanel;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the field name, and the async refresh below still
                    // runs.
                    LogWriterClass.WriteErrorLog("MainFiormExtended-UpdateApplicationView", ex, fname.NullToEmptyString());
                }

            }

            string fieldname = fname;

            // Runs for every call, including an empty name or a field or panel that was not found.
            await UpdateApplicationViewAsync(fieldname, skipFocus);
        }

    }
}
