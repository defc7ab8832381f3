/*
 * Builds the page's toolbar and overflow menu from the current field's actions, and locks,
 * unlocks, focuses and fills in the current application's fields. RebuildToolbarItems ranks
 * regular and context actions by a priority number and turns the top ones into primary toolbar
 * items. It copies the built items into an overflow menu behind a More button, and falls back to
 * plain image buttons from application-level actions when the field offers none. The lock methods
 * set the application's IsBusy flag, which the action buttons built here check before running, and
 * the unlock methods clear it. Most UI changes are posted with Device.BeginInvokeOnMainThread,
 * though a few methods touch controls directly on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evtetro.Common;
using Evtetro.WMS.Desktop.Interfaces;
using Evtetro.WMS.Desktop.Services;
using Xamarin.Forms;

namespace Evtetro.WMS.Desktop
{
    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        /// <summary>
        /// Rebuilds the toolbar from scratch on every call, then takes one of two paths. When the
        /// current field has any actions or context actions, it ranks them, puts the top ones on
        /// the toolbar, copies the built items into the overflow menu and adds a More button.
        /// Otherwise it falls back to tappable images built from the application-level actions.
        /// Everything is read from DesktopClient.CurrentApplication.CurrentField.
        /// </summary>
        public void RebuildToolbarItems(Field field)
        {
            // Clearing first keeps items from a previous field from piling up, because the rest of
            // the method only adds.
            DesktopClient.CurrentApplication.ToolbarItems.Clear();


            DesktopClient.CurrentApplication.RemoveEnterButton();
            DesktopClient.CurrentApplication.ResetOverflowMenu();

            if (DesktopClient.CurrentApplication.CurrentField != null)
            {
                // Both lists are checked, so a field with only context actions still takes the
                // ranked toolbar path. A field with neither falls through to the application-level
                // toolbar at the end.
                if (DesktopClient.CurrentApplication.CurrentField.Actions.Count > 0 || DesktopClient.CurrentApplication.CurrentField.ContextActions.Count > 0)
                {
                    var currentField = DesktopClient.CurrentApplication.CurrentField;

                    DesktopClient.CurrentApplication.SetPrintIcon();

                    // Each toolButton holds only a name, a rank and whether it is a context
                    // action. The real FieldAction is looked up again by name when the ToolbarItem
                    // is built, so two actions with the same name both resolve to the first one.
                    var bhtoolbuttons = new List<toolButton>();

                    // Create a list containing all buttons (regular and context) with its priority
                    foreach (FieldAction action in currentField.Actions)
                    {
                        // Ranks used below: lookup and send 100, scan each 99, Scrap 90, print 89,
                        // uom 85, any other action 50, and context actions 40. Enter, camera and
                        // key actions get no rank and never reach the toolbar list. Matching
                        // ignores case, and the camera, key and scan each checks match on prefix.
                        if (action.Name.Equals("lookup", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var bhtoolbutton = new toolButton { Name = action.Name, Priority = 100 };
                            bhtoolbuttons.Add(bhtoolbutton);
                        }
                        else if (action.Name.Equals("send", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bhtoolbuttons.Add(new toolButton() { Name = action.Name, Priority = 100 });
                        }
                        else if (action.Name.Equals("enter", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // add the command action
                            if (DesktopClient.ScannerAttached || (DesktopClient.CurrentApplication.Key == "Login"))
                            {
                                // With a scanner attached and the always-show-keyboard mode off,
                                // the ABC button is taken off the toolbar grid. A dedicated enter
                                // button is then added, unless a keyboard choice is already shown
                                // for this application and field.
                                if (DesktopClient.ScannerAttached && !DesktopClient.AlwaysShowKeyboardMode)
                                {
                                    if (DesktopClient.CurrentApplication.AbcButton != null)
                                        DesktopClient.CurrentApplication.ToolbarGrid.Children.Remove(DesktopClient.CurrentApplication.AbcButton);

                                    if (!KeyboardChoices.Choices.IsShown(DesktopClient.CurrentApplication.Key, DesktopClient.CurrentApplication.CurrentField.Name))
                                        DesktopClient.CurrentApplication.AddEnterButton(action, currentField.Name);
                                }

                                // Whatever the branch above did, an Enter entry is placed in the
                                // overflow menu whenever the outer scanner-or-Login condition
                                // holds. Otherwise enter is left out entirely.
                                Command command = new Command(() =>
                                {
                                    action.doAction();
                                });
                                DesktopClient.CurrentApplication.AddOverflowButton("Enter", "enterkey.png", command);
                            }
                        }
                        else if (action.Name.StartsWith("camera", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Camera actions do not become toolbar items. They take over the
                            // prompt icon of the field's input cell, which is cast to Button, so
                            // the icon shows the action's background image and tapping it runs the
                            // action.
                            if (currentField.InputPanelCell != null)
                            {
                                ((Button)currentField.InputPanelCell.PromptIcon).Image = action.Background.Source as FileImageSource;
                                ((Button)currentField.InputPanelCell.PromptIcon).Command = new Command(() =>
                                {
                                    action.doAction();
                                });
                            }
                        }
                        else if (action.Name.StartsWith("key", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // keyboard is only available as an overflow option
                            // add the command action
                            if (DesktopClient.ScannerAttached || (DesktopClient.CurrentApplication.Key == "Login"))
                            {
                                Command command = new Command(() =>
                                {
                                    action.doAction();
                                });
                                DesktopClient.CurrentApplication.AddOverflowButton("Keyboard", "keyboard.png", command);
                            }
                        }
                        else if (action.Name.StartsWith("scan each", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bhtoolbuttons.Add(new toolButton() { Name = action.Name, Priority = 99 });
                        }
                        else if (action.Name.Equals("print", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bhtoolbuttons.Add(new toolButton() { Name = action.Name, Priority = 89 });
                        }
                        else if (action.Name.Equals("uom", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bhtoolbuttons.Add(new toolButton() { Name = action.Name, Priority = 85 });
                        }
                        else if (action.Name.Equals("Scrap", StringComparison.InvariantCultureIgnoreCase))
                        {
                            bhtoolbuttons.Add(new toolButton() { Name = action.Name, Priority = 90 });
                        }
                        else
                        {
                            bhtoolbuttons.Add(new toolButton { Name = action.Name, Priority = 50 });
                        }
                    }
                    if (currentField.ContextActions != null)
                    {
                        foreach (FieldAction action in currentField.ContextActions)
                        {
                            // Context actions rank 40, below every regular action, so they are
                            // built after all ranked regular actions. They land in the primary
                            // area only if fewer items than the slot limit were built before them.
                            bhtoolbuttons.Add(new toolButton { Name = action.Name, Priority = 40, IsContextAction = true });
                        }

                    }

                    // Limit of primary slots: 3 on phones and any other idiom, 8 on tablets.
                    int numberOfButtonsInMenu = 3;
                    if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        numberOfButtonsInMenu = 8;
                    }

                    var toolbarItems = new List<ToolbarItem>();

                    // Order buttons by priority and add the top ones to be displayed
                    foreach (toolButton button in (from b in bhtoolbuttons orderby b.Priority descending select b))
                    {
                        var order = ToolbarItemOrder.Primary;

                        // The count includes Secondary items already built. Any button whose name
                        // starts with Delete goes to Secondary regardless of free slots.
                        if (toolbarItems.Count >= numberOfButtonsInMenu || button.Name.StartsWith("Delete", StringComparison.InvariantCultureIgnoreCase))
                        {
                            order = ToolbarItemOrder.Secondary;
                        }

                        if (!button.IsContextAction)
                        {
                            // Regular actions are matched here by exact, case-sensitive name; the
                            // earlier case-insensitive checks only chose the rank.
                            FieldAction action = currentField.Actions.FirstOrDefault(a => a.Name == button.Name);
                            if (action != null)
                            {
                                // Text falls back to the action name when ButtonText is empty. The
                                // icon goes through BuildToolbarIcon, so Scan Each and Scrap show
                                // their selected state as it is at build time.
                                var btnEv = new ToolbarItem
                                {
                                    Text = string.IsNullOrEmpty(action.ButtonText) ? action.Name : action.ButtonText,
                                    Icon = BuildToolbarIcon(action.Name, action.Background.Source as FileImageSource),
                                    Order = order,
                                    Command = new Command(() =>
                                    {
                                        // The IsBusy check blocks the action while LockScreen or
                                        // LockLauncherScreen has marked the application busy. When
                                        // not busy, the keyboard is dismissed before the action
                                        // runs.
                                        if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                        {
                                            DependencyService.Get<IForceKeyboardDismissalService>().DismissKeyboard();  // closes it

                                            action.doAction();
                                        }
                                    })
                                };

                                AutomationProperties.SetIsInAccessibleTree(btnEv, true);
                                AutomationProperties.SetName(btnEv, btnEv.Text);

                                toolbarItems.Add(btnEv);
                            }
                        }
                        else
                        {
                            FieldAction caction = currentField.ContextActions.FirstOrDefault(a => a.Name == button.Name);
                            if (caction != null)
                            {
                                if (!caction.IsToggle)
                                {
                                    // Icon choice for a plain context action: its own background
                                    // image if it has one. Otherwise it is trash.png when the
                                    // lowercased button text contains delete or starts with del,
                                    // else no icon.
                                    FileImageSource img = new FileImageSource();
                                    if (caction.Background == null)
                                    {
                                        if (caction.ButtonText.ToLower().Contains("delete") || caction.ButtonText.ToLower().StartsWith("del "))
                                        {
                                            img = "trash.png";
                                        }
                                        else { img = null; }
                                    }
                                    else
                                    {
                                        // A background source that is not a FileImageSource
                                        // becomes no icon through the as cast.
                                        img = caction.Background.Source as FileImageSource;
                                    }

                                    // The label drops every occurrence of Delete and a leading
                                    // Del, so Delete Line becomes Line and Del Row becomes Row.
                                    // The Delete check here is case-sensitive, so delete line
                                    // keeps its text even though it can still get the trash icon
                                    // above.
                                    string txt = string.IsNullOrEmpty(caction.ButtonText) ? caction.Name : caction.ButtonText;
                                    if (txt.Contains("Delete")) txt = txt.Replace("Delete", "").Trim();
                                    if (txt.StartsWith("Del ")) txt = txt.Replace("Del ", "").Trim();

                                    var btnEv = new ToolbarItem
                                    {
                                        Text = txt,
                                        Icon = img,
                                        Order = order,
                                        Command = new Command(() =>
                                        {
                                            if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                            {
                                                caction.doAction();
                                            }
                                        })
                                    };

                                    AutomationProperties.SetIsInAccessibleTree(btnEv, true);
                                    AutomationProperties.SetName(btnEv, btnEv.Text);

                                    toolbarItems.Add(btnEv);
                                }
                                else
                                {
                                    // Toggle context actions take their text and icon from the
                                    // selected or unselected variants. Text falls back to the
                                    // name, and the icon to an image made from an empty string.
                                    // Both are fixed when the item is built, so a change of
                                    // IsSelected shows only after the toolbar is rebuilt.
                                    var btnEv = new ToolbarItem
                                    {
                                        Text = caction.IsSelected
                                            ? (string.IsNullOrEmpty(caction.SelectedText) ? caction.Name : caction.SelectedText)
                                            : (string.IsNullOrEmpty(caction.UnSelectedText) ? caction.Name : caction.UnSelectedText),
                                        Icon = caction.IsSelected
                                            ? (caction.SelectedBackground == null ? (ImageSource)"" : caction.SelectedBackground.Source) as FileImageSource
                                            : (caction.UnSelectedBackground == null ? (ImageSource)"" : caction.UnSelectedBackground.Source) as FileImageSource,
                                        Order = order,
                                        Command = new Command(() =>
                                        {
                                            if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                            {
                                                caction.doAction();
                                            }
                                        })
                                    };

                                    AutomationProperties.SetIsInAccessibleTree(btnEv, true);
                                    AutomationProperties.SetName(btnEv, btnEv.Text);

                                    toolbarItems.Add(btnEv);
                                }
                            }
                        }
                    }

                    // This is to set the toolbar items to be accessible for Talkback by declaring them as Accessible and creating a label.
                    foreach (var t in toolbarItems.Where(t => t.Order == ToolbarItemOrder.Primary))
                    {
                        AutomationProperties.SetIsInAccessibleTree(t, true);
                        AutomationProperties.SetName(t, t.Text);
                        Label l = new Label();
                        l.Text = t.Text;
                        AutomationProperties.SetLabeledBy(t, l);
                        DesktopClient.CurrentApplication.ToolbarItems.Add(t);
                    }

                    //make the page title have properties for descender letters
                    if (toolbarItems.Where(t => t.Order == ToolbarItemOrder.Primary).Count() > 2)
                    {
                        if (!DesktopClient.CurrentApplication.Title.IsNullOrEmpty())
                        {
                            _title = DesktopClient.CurrentApplication.Title;
                            DesktopClient.CurrentApplication.Title = "";
                        }
                    }
                    else if (DesktopClient.CurrentApplication.Title.IsNullOrEmpty() && !_title.IsNullOrEmpty())
                    {
                        DesktopClient.CurrentApplication.Title = _title;
                    }

                    // This list holds every built item, not just the Secondary ones. Sorting by
                    // Order puts the Primary items first, so the overflow menu repeats the toolbar
                    // buttons before the rest.
                    var otherToolbarItems = toolbarItems.OrderBy(t => t.Order).ToList();

                    // add the remaining actions to the overflow menu
                    if ((otherToolbarItems.Any() || DesktopClient.CurrentApplication.MenuStack.Children.Any()))
                    {
                        // On the Item field of an application whose key contains transfers, Send
                        // is pulled out and re-added just before the third remaining item.
                        // Example: Lookup, Send, Print, UOM gives the overflow order Lookup,
                        // Print, Send, UOM. If fewer than three items remain, Send is not added to
                        // the overflow at all.
                        if (DesktopClient.CurrentApplication.Key.ToLower().Contains("transfers") && DesktopClient.CurrentApplication.CurrentField.Name.Equals("Item"))
                        {
                            ToolbarItem save = otherToolbarItems.FirstOrDefault(i => i.Text.ToLower().Equals("send"));
                            if (save != null)
                            {
                                otherToolbarItems.Remove(save);
                            }

                            foreach (ToolbarItem otherToolbarItem in otherToolbarItems)
                            {
                                if (otherToolbarItems.IndexOf(otherToolbarItem) == 2)
                                {
                                    if (save != null)
                                    {
                                        DesktopClient.CurrentApplication.AddOverflowButton(save.Text, save.Icon,
                                            save.Command);
                                    }
                                    DesktopClient.CurrentApplication.AddOverflowButton(otherToolbarItem.Text,
                                        otherToolbarItem.Icon, otherToolbarItem.Command);
                                }
                                else
                                {
                                    DesktopClient.CurrentApplication.AddOverflowButton(otherToolbarItem.Text,
                                        otherToolbarItem.Icon, otherToolbarItem.Command);
                                }
                            }
                        }
                        else
                        {
                            foreach (ToolbarItem otherToolbarItem in otherToolbarItems)
                            {
                                DesktopClient.CurrentApplication.AddOverflowButton(otherToolbarItem.Text, otherToolbarItem.Icon, otherToolbarItem.Command);
                            }
                        }

                        // The More button is always Primary, carries no busy check, and only sets
                        // OverflowIsVisible. Its accessible name has Button appended, so it is
                        // read as More Button.
                        Command moreocmd = new Command(() =>
                        {
                            DesktopClient.CurrentApplication.OverflowIsVisible = true;
                        });

                        ToolbarItem moreBtnEv = new ToolbarItem
                        {
                            Text = "More",
                            Icon = "more.png",
                            Order = ToolbarItemOrder.Primary,
                            Command = moreocmd
                        };

                        AutomationProperties.SetIsInAccessibleTree(moreBtnEv, true);
                        AutomationProperties.SetName(moreBtnEv, $"{moreBtnEv.Text} Button");

                        DesktopClient.CurrentApplication.ToolbarItems.Add(moreBtnEv);
                    }
                    return;
                }
            }

            // Fallback path, reached when there is no current field or the field has no actions of
            // either kind. The ToolBar view is refilled with one tappable image per
            // application-level action, in reverse order, skipping any whose name starts with key.
            if (DesktopClient.CurrentApplication.Actions.Count > 0)
            {
                DesktopClient.CurrentApplication.ToolBar.Children.Clear();
                foreach (FieldAction action in DesktopClient.CurrentApplication.Actions.FastReverse())
                {
                    if (!action.Name.ToLower().StartsWith("key"))
                    {
                        Image btn = new Image
                        {
                            Source = (action.Background == null) ? "" : (ImageSource)action.Background.Source,
                            Aspect = Aspect.AspectFit,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // Same IsBusy guard as the toolbar items, but without
                                    // dismissing the keyboard.
                                    Command = new Command(() =>
                                    {
                                        if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                        {
                                            action.doAction();
                                        }
                                    }),
                                    NumberOfTapsRequired = 1
                                }
                            }
                        };
                        DesktopClient.CurrentApplication.ToolBar.Children.Add(btn);
                    }
                }
            }
        }

        /// <summary>
        /// Lookup, pallet and enter are always Primary. Any other name except submit is Primary
        /// while the toolbar holds three items or fewer, and Secondary after that. Example: with
        /// two items on the toolbar, print is Primary and submit is Secondary; with four items,
        /// print is Secondary too. Comparisons use the current culture, unlike the invariant checks
        /// in RebuildToolbarItems.
        /// </summary>
        private ToolbarItemOrder SetToolOrder(string name)
        {
            if (string.Equals(name, "Lookup", StringComparison.CurrentCultureIgnoreCase))
                return ToolbarItemOrder.Primary;
            if (string.Equals(name, "pallet", StringComparison.CurrentCultureIgnoreCase))
                return ToolbarItemOrder.Primary;
            if (string.Equals(name, "enter", StringComparison.CurrentCultureIgnoreCase))
                return ToolbarItemOrder.Primary;

            if (DesktopClient.CurrentApplication.ToolbarItems.Count <= 3 && string.Equals(name, "submit", StringComparison.CurrentCultureIgnoreCase) == false)
                return ToolbarItemOrder.Primary;

            return ToolbarItemOrder.Secondary;
        }

        /// <summary>
        /// Scan Each and Scrap ignore the given image and show a selected or unselected resource
        /// icon based on the application's ScanEach and IsScrapSelected flags. These names must
        /// match exactly, including case. Any other action whose image file is question.png gets no
        /// icon, and all others keep their own image.
        /// </summary>
        private FileImageSource BuildToolbarIcon(string name, FileImageSource image)
        {
            if (name == "Scan Each")
            {
                if (DesktopClient.CurrentApplication.ScanEach)
                {
                    return Properties.Resources.Tool_ScanEach_Selected.Source as FileImageSource;
                }
                return Properties.Resources.Tool_ScanEach.Source as FileImageSource;
            }

            if (name == "Scrap")
            {
                if (DesktopClient.CurrentApplication.IsScrapSelected)
                {
                    return Properties.Resources.Tool_Scrap_Selected.Source as FileImageSource;
                }
                return Properties.Resources.Tool_Scrap_UnSelected.Source as FileImageSource;
            }

            if (image.File.Equals("question.png"))
            {
                return null;
            }
            return image;
        }

        public void RemoveAllFields()
        {
        }

        /// <summary>
        /// Passes the three arguments unchanged to DeviceSettings.GetMFSetup.
        /// </summary>
        public void LoadCompanyData(bool warn = true,int timeout = 90000, bool forceReload = false)
        {
            DeviceSettings.GetMFSetup(warn, timeout, forceReload);
        }

        public void RemoveField(Field field)
        {
        }

        public void ActivateInputFor(string fieldName, string labelValue = "")
        {
        }

        public void ActivateInputFor()
        {
        }

        public void ActivateInputFor(Field field)
        {
        }

        /// <summary>
        /// The current field is read when the posted work runs on the main thread, not when this
        /// method is called. A field change in between therefore receives the value, and with no
        /// current field the value is dropped. UpdateApplicationView then refreshes the view for
        /// that field's name.
        /// </summary>
        public void SetInputText(string value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DesktopClient.CurrentApplication.CurrentField != null)
                {
                    DesktopClient.CurrentApplication.CurrentField.Text = value;
                    UpdateApplicationView(DesktopClient.CurrentApplication.CurrentField.Name);
                }
            });
        }

        /// <summary>
        /// Same timing and null handling as SetInputText, but sets the field's label value instead
        /// of its text.
        /// </summary>
        public void SetLabelText(string value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DesktopClient.CurrentApplication.CurrentField != null)
                {
                    DesktopClient.CurrentApplication.CurrentField.LabelValue = value;
                    UpdateApplicationView(DesktopClient.CurrentApplication.CurrentField.Name);
                }
            });
        }

        /// <summary>
        /// Targets the given field directly, so the result does not depend on which field is
        /// current when the posted work runs.
        /// </summary>
        public void SetLabelText(string value, Field field)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                field.LabelValue = value;
                UpdateApplicationView(field.Name);
            });
        }

        /// <summary>
        /// Like the two-argument SetLabelText, but writes the field's text.
        /// </summary>
        public void SetTextBoxText(string value, Field field)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                field.Text = value;
                UpdateApplicationView(field.Name);
            });
        }

        // lock all can be set to false if talkback is enabled so they can swipe around
        public void LockScreen(string message, bool lockall = true)
        {
            // Marks the application busy, starts the indicator, shows the message in the info bar
            // and disables every field's input cell, all on the main thread. If no message is
            // already showing, the text is spoken and a loading dialog shown: the generic Please
            // wait... when lockall is true, else the given message. With lockall, it waits in 100
            // ms steps for at most 50 rounds, about five seconds, then hides the dialog. The wait
            // ends early when busy ends or a message appears. The screen itself stays locked
            // through IsBusy until UnlockScreen.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // IsBusy is set before anything else in the posted work, so toolbar commands are
                // already blocked while the indicator and dialog are still being set up.
                DesktopClient.CurrentApplication.IsBusy = true;
                // The info bar text is only set when an indicator exists.
                if (DesktopClient.CurrentApplication.Indicator != null)
                {
                    DesktopClient.CurrentApplication.Indicator.IsRunning = DesktopClient.CurrentApplication.Indicator.IsVisible = true;
                    DesktopClient.CurrentApplication.InfoBar.Text = message;
                }
                DesktopClient.CurrentApplication.Fields.ForEach(f =>
                {
                    var input = f.InputPanelCell;
                    if (input != null)
                        input.IsEnabled = false;
                });

                var msg = !lockall ? message : "Please wait...";
                Acr.UserDialogs.IUserDialogs dialog = XLabs.Ioc.Resolver.Resolve<Acr.UserDialogs.IUserDialogs>();
                if (DesktopClient.CurrentApplication.IsBusy && dialog != null && !isMessageShowing)
                {
                    await DesktopClient.SpeakTextAsync(msg.NullToEmptyString(), true);
                    dialog.ShowLoading(msg.NullToEmptyString());
                    if (lockall)
                    {
                        for (int count = 0; count < 50 && DesktopClient.CurrentApplication.IsBusy && !isMessageShowing; count++)
                        {
                            await Task.Delay(100);
                        }

                        try
                        {
                            dialog.HideLoading();
                        }
                        catch
                        {
                            // FORM MIGHT NOT BE VISIBLE YET
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Re-enables input cells that are neither read-only nor unfocusable, and shows the message
        /// on a white info bar. IsBusy and the indicator are left as they are, so toolbar actions
        /// stay blocked. Unlike the other lock methods, it runs on the calling thread.
        /// </summary>
        public void UpdateLockMessage(string message)
        {

            // reset fields
            DesktopClient.CurrentApplication.Fields.ForEach(f =>
            {
                var input = f.InputPanelCell;
                if (input != null)
                    input.IsEnabled = !f.ReadOnly && f.Focusable;
            });
            if (DesktopClient.CurrentApplication.Indicator != null)
            {
                DesktopClient.CurrentApplication.InfoBar.Text = message;
                DesktopClient.CurrentApplication.InfoBar.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// Undoes LockScreen on the main thread. Inputs are re-enabled with the same read-only and
        /// focusable rule, IsBusy is cleared, and the indicator is stopped with the info bar
        /// emptied and made transparent. Any loading dialog is then hidden, and a failure while
        /// hiding it is logged.
        /// </summary>
        public void UnlockScreen()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                //reset fields
                DesktopClient.CurrentApplication.Fields.ForEach(f =>
                {
                    var input = f.InputPanelCell;
                    if (input != null)
                        input.IsEnabled = !f.ReadOnly && f.Focusable;
                });

                DesktopClient.CurrentApplication.IsBusy = false;
                if (DesktopClient.CurrentApplication.Indicator != null)
                {
                    DesktopClient.CurrentApplication.Indicator.IsRunning = DesktopClient.CurrentApplication.Indicator.IsVisible = false;
                    DesktopClient.CurrentApplication.InfoBar.Text = string.Empty;
                    DesktopClient.CurrentApplication.InfoBar.BackgroundColor = Color.Transparent;
                }
                try
                {
                    IUserDialogs dialog = XLabs.Ioc.Resolver.Resolve<Acr.UserDialogs.IUserDialogs>();
                    if (dialog != null)
                    {
                        dialog.HideLoading();
                    }
                }
                catch (Exception ex)
                {
                    LogWriterClass.WriteErrorLog("UnlockScreen", ex);
                }
            });
        }

        /// <summary>
        /// IsBusy is set on the calling thread before anything is posted, so code running right
        /// after the call already sees the application as busy. A background task then shows a
        /// Please wait dialog for a fixed 5000 ms and hides it, whether or not the screen was
        /// unlocked in the meantime. Any exception in that task is logged. Unlike LockScreen,
        /// inputs are not disabled.
        /// </summary>
        public void LockLauncherScreen(string message)
        {
            DesktopClient.CurrentApplication.IsBusy = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (DesktopClient.CurrentApplication.Indicator != null)
                {
                    DesktopClient.CurrentApplication.Indicator.IsRunning = DesktopClient.CurrentApplication.Indicator.IsVisible = true;
                    DesktopClient.CurrentApplication.InfoBar.Text = message;
                    DesktopClient.CurrentApplication.InfoBar.BackgroundColor = Color.White;
                }
            });

            Task.Run(async () =>
            {
                try
                {
                    IUserDialogs dialog = XLabs.Ioc.Resolver.Resolve<Acr.UserDialogs.IUserDialogs>();

                    if (DesktopClient.CurrentApplication.IsBusy && !isMessageShowing)
                    {
                        dialog.ShowLoading("Please wait");
                        await Task.Delay(5000);
                        dialog.HideLoading();
                    }
                }
                catch (Exception ex)
                {
                    LogWriterClass.WriteErrorLog("LockLauncherScreen", ex);
                }
            });
        }

        /// <summary>
        /// Clears IsBusy and resets the indicator and info bar directly on the calling thread. It
        /// does not hide the loading dialog; the task started in LockLauncherScreen hides it after
        /// its delay.
        /// </summary>
        public void UnLockLauncherScreen()
        {
            DesktopClient.CurrentApplication.IsBusy = false;
            if (DesktopClient.CurrentApplication.Indicator != null)
            {
                DesktopClient.CurrentApplication.Indicator.IsRunning = DesktopClient.CurrentApplication.Indicator.IsVisible = false;
                DesktopClient.CurrentApplication.InfoBar.Text = string.Empty;
                DesktopClient.CurrentApplication.InfoBar.BackgroundColor = Color.Transparent;
            }
        }

        public void HideScanEachIndicator()
        {
        }

        public void SetNextBoxEnable(bool value)
        {
        }

        public void UpdateInputFieldPanelTextbox(string name)
        {
        }

        /// <summary>
        /// Makes the named field current and moves focus to its input panel, after unlocking the
        /// screen. When the target differs from the current field, the old field's text box colours
        /// go back to default. A non-empty labelValue replaces the field's label.
        /// </summary>
        public void FocusOnTextBoxFor(string fieldName, string labelValue = "", bool keepLocked = false)
        {
            DesktopClient.UnlockScreen();
            
            // Dismiss previous field... empty field is ok
            if (DesktopClient.CurrentApplication.CurrentField != DesktopClient.CurrentApplication.GetField(fieldName) && DesktopClient.CurrentApplication.CurrentField != null)
            {
                if (DesktopClient.CurrentApplication.CurrentField.TextBox != null)
                {
                    DesktopClient.CurrentApplication.CurrentField.TextBox.BackgroundColor = Color.Default;
                    DesktopClient.CurrentApplication.CurrentField.TextBox.TextColor = Color.Default;
                }
            }

            // GetField's result becomes the current field even when it is null, as for an unknown
            // name. UpdateApplicationView still runs with that name.
            DesktopClient.CurrentApplication.CurrentField = DesktopClient.CurrentApplication.GetField(fieldName);

            if (DesktopClient.CurrentApplication.CurrentField != null)
            {
                DesktopClient.CurrentApplication.CurrentField.Visible = true;
                if (!labelValue.Equals(String.Empty))
                    DesktopClient.CurrentApplication.CurrentField.LabelValue = labelValue;
            }
            UpdateApplicationView(fieldName);

            Device.BeginInvokeOnMainThread(() =>
            {
                // move the focus to the textbox
                var listView = DesktopClient.CurrentApplication.TableListView;
                if (listView != null && DesktopClient.CurrentApplication.CurrentField != null)
                {
                    // The panel is found by its StyleId, which is panel followed by the field
                    // name; for a field named Item that is panelItem.
                    var focusField = listView.Children.OfType<InputPanel>().FirstOrDefault(x => x.StyleId == "panel" + DesktopClient.CurrentApplication.CurrentField.Name);
                    if (focusField != null)
                    {
                        if (focusField.IsEnabled)
                        {
                            // A panel that already has focus is reset and focused again, so
                            // setting IsFocused has an effect even when it was already true.
                            // Disabled panels are not focused.
                            if (focusField.IsFocused)
                            {
                                focusField.ResetFocus();
                                focusField.IsFocused = true;
                            }
                            else
                            {
                                focusField.IsFocused = true;
                            }
                        }
                    }
                }
            });
        }

        public void FocusOnTextBoxFor()
        {
        }
        public void FocusOnTextBoxFor(Field field)
        {
        }

        /// <summary>
        /// Writes to DesktopClient.activeTextBox rather than to the current field, and only when a
        /// current field exists. It runs on the calling thread.
        /// </summary>
        public void SetActiveTextBoxText(string value)
        {
            if (DesktopClient.CurrentApplication.CurrentField != null)
            {
                DesktopClient.activeTextBox.Text = value;
            }
        }

        public void SetForHideScanEach()
        {
        }
    }
}
