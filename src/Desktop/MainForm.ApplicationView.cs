/*
 * Rebuilds the on-screen form for the current application so that its input panels, toolbar and
 * focus match the application's field list, and reports through a task whether the rebuild
 * finished. All work is posted to the main thread. The toolbar items are reset first, and at least
 * one field is made visible. Each field then gets a new panel or has its existing panel updated,
 * matched by a StyleId of "panel" plus the field name; panels of hidden fields are removed.
 * Toolbar actions are then rebuilt from the current field or the application, and the panel of the
 * current field is focused last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs;
using HoneywellIntegration;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.TextToSpeech;
using Plugin.Vibrate;
using RestSharp;
using Evtetro.WMS.Desktop;
using Evtetro.WMS.Desktop.Services;
using Evtetro.WMS.Native;
using Xamarin.Forms.Internals;

namespace Evtetro.WMS.Desktop {
    public partial class MainForm:ContentPage {
        /// <summary>
        /// The result comes from a TaskCompletionSource because the real work runs later on the
        /// main thread. The task completes with true when the whole rebuild ran, and with false
        /// when any exception escaped it. It never faults. Passing skipFocus as true leaves focus
        /// where it is.
        /// </summary>
        public Task<bool> UpdateApplicationViewAsync(string fname="", bool skipFocus=false) {
            var updateApplicationViewTask = new TaskCompletionSource<bool>();

            // Every view change below happens inside this posted delegate. The method itself
            // returns at once, before any of it runs.
            Device.BeginInvokeOnMainThread (() => {
                try
                {
                    if(DesktopClient.CurrentApplication != null && MainActivity.MainApp != null)
                        MainActivity.MainApp.SetNavigationTint(DesktopClient.CurrentApplication.Key);

                    // The toolbar reset has its own try, so a failure here is only written to the
                    // console and the rebuild goes on.
                    try
                    {
                        // For PackingGrid the items are copied to an array, cleared and added back
                        // in the same order, so the same items remain after the clear. Every other
                        // application starts with no toolbar items.
                        if(DesktopClient.CurrentApplication.Key == "PackingGrid")
                        {
                            var toolbarItems = DesktopClient.CurrentApplication.ToolbarItems.ToArray();
                            DesktopClient.CurrentApplication.ToolbarItems.Clear();
                            foreach(var tbi in toolbarItems)
                                DesktopClient.CurrentApplication.ToolbarItems.Add(tbi);
                        }
                        else
                        {
                            DesktopClient.CurrentApplication.ToolbarItems.Clear();
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    DesktopClient.CurrentApplication.OverflowIsVisible = false;

                    InputPanel focusedPanel = null;
                    InputPanel panelToFocus = null;

                    // children is the live child collection of the table view, so the inserts and
                    // removes below change the screen directly. count is the number of visible
                    // fields handled so far and serves as the insert position for new panels.
                    var children = DesktopClient.CurrentApplication.TableListView.Children;
                    int index = 0;
                    int count = 0;
                    // If there are fields but none is visible, the first one is forced visible so
                    // the form is never empty. With zero fields nothing is changed.
                    if(DesktopClient.CurrentApplication.Fields.Any())
                    {
                        if(!DesktopClient.CurrentApplication.Fields.Any(n => n.Visible))
                        {
                            DesktopClient.CurrentApplication.Fields[0].Visible = true;
                        }
                    }
                    HideQtyScannedField();
                    // Fields are handled in list order. For example, with A visible, B hidden and
                    // C visible and no panels yet, A's panel goes in at 0 and C's at 1. A panel
                    // that B already had is removed.
                    foreach (Field f in DesktopClient.CurrentApplication.Fields)
                    {
                        // Null actions and actions without a delegate are dropped first, so the
                        // commands built below can call doAction directly.
                        f.Actions.RemoveAll(a => a == null || a.doAction == null);
                        // tbProceed is the delegate of the first action named exactly "Enter", or
                        // null when there is none. It becomes the panel's submit command.
                        var tbProceed = f.Actions.Where(a => a != null).FirstOrDefault(x => x.Name == "Enter") != null ? f.Actions.Where(a => a != null).First(x => x.Name == "Enter").doAction : null;
                        // The cast inside the lookup expects every child to be an InputPanel; any
                        // other child type throws, and the task then yields false.
                        var cell = children.FirstOrDefault(p=>((InputPanel)p).StyleId == "panel" + f.Name);
                        if (f.Visible)
                        {
                            if (cell == null)
                            {
                                // A new read-only panel is disabled and gets no Enter, lookup or
                                // focus handlers. It gets a tap on its image that opens the image
                                // full screen.
                                if (f.ReadOnly)
                                {
                                    var newCell = new InputPanel(f.HasSwitch) {
                                        Text=f.Text,
                                        Label = f.LabelValue,
                                        IsWidePrompt = f.IsWidePrompt,
                                        IsFullWidthTextbox = f.IsFullWidthTextbox
                                    };

									newCell.StyleId = "panel" + f.Name;
                                    newCell.IsEnabled=false;
                                    newCell.HasSwitch = f.HasSwitch;
                                    newCell.IsVisible = true;
                                    newCell.ReadAsChars = f.ReadAsChars;
                                    newCell.ReadString = f.ReadString;
                                    newCell.TouchAction = f.TouchAction;
                                    newCell.Name = f.Name;
                                    children.Insert (count, newCell);
                                    // If the new read-only panel reports focus and this is the
                                    // current field, that focus is cleared. panelToFocus is never
                                    // taken from a read-only field.
                                    if (newCell.IsFocused == true) {
                                        focusedPanel = newCell;
                                    }
                                    
                                    if (DesktopClient.CurrentApplication.CurrentField != null) {
                                        if (f.Name == DesktopClient.CurrentApplication.CurrentField.Name && focusedPanel != null) {
                                            focusedPanel.IsFocused = false;
                                        }
                                    }
                                    newCell.Image.GestureRecognizers.Add(new TapGestureRecognizer()
                                    {
                                        NumberOfTapsRequired = 1,
                                        Command = new Xamarin.Forms.Command(async () => {
                                            // The image source is read from the panel when the tap
                                            // happens, so the page shows whatever image the panel
                                            // holds at that moment.
                                            var page = new FullScreenImagePage()
                                            {
                                                BindingContext = new TransformImageViewModel()
                                                {
                                                    ImageSource=newCell.Image.Source,
                                                    Navigation=Navigation
                                                }
                                            };
                                            await Navigation.PushAsync(page);
                                        })
                                    });
                                    // The field keeps a reference to the panel showing it, whether
                                    // the panel is new or reused.
                                    f.InputPanelCell = newCell;
                                }
                                else
                                {
                                    var newCell = new InputPanel(f.HasSwitch) {
                                        Text=f.Text,
                                        Label = f.LabelValue,
                                        IsWidePrompt=f.IsWidePrompt,
                                        IsFullWidthTextbox = f.IsFullWidthTextbox
                                    };

                                    newCell.IsVisible = true;
                                    newCell.StyleId = "panel" + f.Name;
                                    newCell.IsEnabled=!f.ReadOnly;
                                    // Input is masked only for fields named exactly "Password" or
                                    // "VerifyItem".
                                    newCell.IsPassword=(f.Name=="Password"||f.Name=="VerifyItem");
                                    newCell.AllowsLowerCase = f.AllowsLowercase;
                                    newCell.HasSwitch = f.HasSwitch;
                                    newCell.ReadAsChars = f.ReadAsChars;
                                    newCell.ReadString = f.ReadString;
                                    newCell.Name = f.Name;
                                    newCell.GotFocus -= f.TextGotFocus; //make sure we dont have dupes
                                    newCell.LostFocus -= f.TextLostFocus; 
                                    newCell.GotFocus += f.TextGotFocus;
                                    newCell.LostFocus += f.TextLostFocus;
                                    newCell.TouchAction = f.TouchAction;
                                    newCell.MaxDecimals = f.MaxDecimals;

                                    // When an Enter action exists, the panel's submit command
                                    // sends that delegate to DesktopClient.ProceedInput.
                                    if (tbProceed != null)
                                        newCell.DoAction = new Xamarin.Forms.Command(() => {
                                            DesktopClient.ProceedInput(tbProceed,null);
                                        });

                                    // For a switch, the field named "Demo" (in any case) shows the
                                    // application's demo mode. Other switches use
                                    // Convert.ToBoolean on ValueAsInt, so 0 is off and any other
                                    // number is on. A TouchAction then replaces the Enter command
                                    // set above.
                                    if (newCell.HasSwitch) {
                                        if (string.Equals(f.Name, "Demo", StringComparison.OrdinalIgnoreCase)) {
	                                        newCell.IsSwitched = DesktopClient.AppHeaderModel.DemoMode;
                                        }
                                        else {
                                            newCell.IsSwitched = Convert.ToBoolean(f.ValueAsInt);
                                        }
                                        if (f.TouchAction != null)
                                            newCell.DoAction = new Xamarin.Forms.Command(() => {
                                                f.TouchAction();
                                            });
                                    }
                                    newCell.NumericOnly=f.NumericOnly;
                                    // A name containing "Quantity" (case-sensitive) forces numeric
                                    // input with the company's quantity decimals, overriding the
                                    // field's own settings. For example, "PickQuantity" matches
                                    // but "quantity" does not.
                                    if(f.Name.Contains("Quantity"))
                                    {
                                        newCell.NumericOnly=true;
                                        newCell.MaxDecimals = DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty;
                                    }
                                    newCell.MaxLength=f.MaxLength;
                                    // The first action whose name contains "lookup" in any letter
                                    // case becomes the lookup command.
                                    var lookup=f.Actions.FirstOrDefault(a=>a.Name.ToLower().Contains("lookup"));
                                    if(lookup!=null)
                                    {
                                        newCell.LookupAction=new Xamarin.Forms.Command( () => {
                                            lookup.doAction();
                                        });
                                    }
                                    // When several visible fields share the current field's name,
                                    // the last one handled wins.
                                    if (DesktopClient.CurrentApplication.CurrentField != null)
                                    {
                                        if (f.Name == DesktopClient.CurrentApplication.CurrentField.Name)
                                        {
                                            panelToFocus = newCell;
                                        }
                                    }
                                    // The panel is inserted at count, so new panels keep the order
                                    // of the visible fields.
                                    children.Insert(count, newCell);
                                    if (newCell.IsFocused == true)
                                    {
                                        focusedPanel = newCell;
                                    }
                                    f.InputPanelCell = newCell;
                                }
                            }
                            else
                            {
                                // An existing editable panel is updated in place rather than
                                // replaced. Its position among the children does not change.
                                if (!f.ReadOnly)
                                {
                                    var control=(InputPanel)cell;
                                    control.IsEnabled=!f.ReadOnly;
                                    control.IsWidePrompt=f.IsWidePrompt;
                                    // Text is assigned while the text field's Handled flag is
                                    // forced to true, and the flag is then put back to its earlier
                                    // value. Anything that checks the flag during this assignment
                                    // therefore sees it as handled.
                                    var tbh = control.TextField.Handled;
                                    control.TextField.Handled=true;
                                    control.Text = f.Text;
                                    control.TextField.Handled = tbh;
                                    control.ReadAsChars = f.ReadAsChars;
                                    control.ReadString = f.ReadString;
                                    control.Label=f.LabelValue;
                                    control.Name = f.Name;
                                    control.GotFocus-=f.TextGotFocus; //make sure we dont have dupes
                                    control.LostFocus-=f.TextLostFocus; 
                                    control.GotFocus+=f.TextGotFocus;
                                    control.LostFocus+=f.TextLostFocus;
                                    control.TouchAction = f.TouchAction;
                                    control.IsFullWidthTextbox = f.IsFullWidthTextbox;
                                    control.MaxDecimals = f.MaxDecimals;
                                    // The Enter command is added only if the panel has no command
                                    // yet, so a command already in place is kept. A TouchAction,
                                    // when present, always overwrites it.
                                    if (tbProceed != null)
                                        if (control.DoAction == null)
                                            control.DoAction = new Xamarin.Forms.Command(() => {
                                                DesktopClient.ProceedInput(tbProceed,null);
                                            });
                                    if (f.TouchAction != null)
                                        control.DoAction = new Xamarin.Forms.Command(() => {
                                            f.TouchAction();
                                        });
                                    
                                    if (control.IsFocused == true) {
                                        focusedPanel = control;
                                    }
                                    control.NumericOnly=f.NumericOnly;
                                    if(f.Name.Contains("Quantity"))
                                    {
                                        control.NumericOnly=true;
                                        control.MaxDecimals = DeviceSettings.CurrentCompany.NumberOfDecimalPlacesInQty;
                                    }
                                    var lookup=f.Actions.FirstOrDefault(a=>a.Name.ToLower().Contains("lookup"));
                                    // An existing lookup command is kept as it is and still calls
                                    // the action it captured when it was built.
                                    if(lookup!=null&&control.LookupAction==null)
                                    {
                                        control.LookupAction=new Xamarin.Forms.Command( () => {
                                            lookup.doAction();
                                        });
                                    }
                                    if (DesktopClient.CurrentApplication.CurrentField != null)
                                    {
                                        if (f.Name == DesktopClient.CurrentApplication.CurrentField.Name)
                                        {
                                            panelToFocus = control;
                                        }
                                    }

                                    f.InputPanelCell = control;
                                }
                                else {
                                    // A reused read-only panel has its lookup and submit commands
                                    // cleared, so no command from an earlier state remains. A
                                    // switch takes its state from ValueAsBoolean.
                                    var control=(InputPanel)cell;
                                    control.IsEnabled=!f.ReadOnly&&f.Focusable;
                                    control.IsWidePrompt=f.IsWidePrompt;
                                    control.Text=f.Text;
                                    if(f.HasSwitch)
                                    {
                                        control.IsSwitched=f.ValueAsBoolean;
                                    }
                                    control.Label=f.LabelValue;
                                    control.LookupAction=null;
                                    control.NumericOnly=f.NumericOnly;
                                    control.DoAction=null;
                                    control.ReadAsChars = f.ReadAsChars;
                                    control.ReadString = f.ReadString;
                                    control.TouchAction = f.TouchAction;
                                    control.IsFullWidthTextbox = f.IsFullWidthTextbox;
                                    // As with a new read-only panel, focus found here is cleared
                                    // when this is the current field.
                                    if (control.IsFocused)
                                        focusedPanel = control;
                                    if (DesktopClient.CurrentApplication.CurrentField != null)
                                    {
                                        if (f.Name == DesktopClient.CurrentApplication.CurrentField.Name && focusedPanel != null)
                                        {
                                            focusedPanel.IsFocused = false;
                                        }
                                    }
                                    f.InputPanelCell = control;
                                }
                            }
                            // count advances only for visible fields, so hidden fields take no
                            // slot.
                            count++;
                        }
                        else if (cell != null)
                        {
                            // A hidden field's panel is taken off the screen. The field's
                            // InputPanelCell reference is left unchanged.
                            children.Remove(cell);
                        }
                        index++;
                    }
                    // Null entries are removed from the current field's context actions and
                    // actions before the toolbar source is chosen.
                    if (DesktopClient.CurrentApplication.CurrentField != null)
                    {
                        if (DesktopClient.CurrentApplication.CurrentField.ContextActions.Count > 0)
                        {
                            DesktopClient.CurrentApplication.CurrentField.ContextActions.RemoveAll(a => a == null);
                        }
                    }

                    if (DesktopClient.CurrentApplication.CurrentField != null)
                    {
                        if (DesktopClient.CurrentApplication.CurrentField.Actions.Count > 0)
                        {
                            DesktopClient.CurrentApplication.CurrentField.Actions.RemoveAll(a => a == null);
                        }
                    }

                    // The current field's own actions take priority, and RebuildToolbarItems
                    // builds the toolbar from that field. Only when it has none are the
                    // application-level actions used.
                    if (DesktopClient.CurrentApplication.CurrentField != null && (DesktopClient.CurrentApplication.CurrentField.Actions.Count > 0 || DesktopClient.CurrentApplication.CurrentField.ContextActions.Count > 0))
                    {
                        var f = DesktopClient.CurrentApplication.CurrentField;
                        f.Actions.RemoveAll(a => a == null);
                        this.RebuildToolbarItems(f);
                    }
                    else if (DesktopClient.CurrentApplication.Actions.Count > 0)
                    {
                        DesktopClient.CurrentApplication.ToolBar.Children.Clear();
                        // The application actions are added in reverse list order. Names starting
                        // with "key" in any letter case are skipped. Each image shows the action's
                        // Background source, or an empty source when there is none, and runs
                        // doAction when tapped.
                        foreach (FieldAction action in DesktopClient.CurrentApplication.Actions.FastReverse())
                        {
                            if (!action.Name.ToLower().StartsWith("key"))
                            {
                                var image = new Xamarin.Forms.Image() {Source = action.Background == null ? "" : action.Background.Source, Aspect = Aspect.AspectFit};
                                image.HorizontalOptions=LayoutOptions.CenterAndExpand;
                                image.ClassId=action.Name;
                                image.GestureRecognizers.Add(new TapGestureRecognizer()
                                {
                                    Command = new Xamarin.Forms.Command(() => {
                                        action.doAction();
                                    }),
                                    NumberOfTapsRequired = 1
                                });
                                DesktopClient.CurrentApplication.ToolBar.Children.Add(image);
                            }
                        }
                    }
                    // Focus is set last, after every panel is in place. ResetFocus runs before
                    // IsFocused is set.
                    if (panelToFocus != null && skipFocus==false)
                    {
                        panelToFocus.ResetFocus();
                        panelToFocus.IsFocused = true;
                    }
					updateApplicationViewTask.SetResult(true);
                }
                catch (Exception)
                {
					// Any exception from the steps above becomes a false result rather than a
					// faulted task.
					updateApplicationViewTask.SetResult(false);
                }
            });
            // Callers must await this task to know when the view has actually been updated.
            return updateApplicationViewTask.Task; 
        }
    }
}
