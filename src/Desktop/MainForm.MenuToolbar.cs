/*
 * Fills the app's toolbar for a DesktopForms screen. It first swaps the last existing item for a
 * primary "More" button. It then adds a secondary menu item for each of the form's actions and
 * context actions, leaving out the names in a fixed list of hardware-key buttons. Every added
 * command calls RebuildToolbarItems(f). Menu items do this only when an application exists and is
 * not busy, and only then run the action's doAction. All work changes
 * DesktopClient.CurrentApplication.ToolbarItems in place, so the items already on the toolbar
 * decide what gets removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using HoneywellSDK;
using Humanizer;
using RestSharp;
using Evtetro.WMS.Desktop.Controls;
using Evtetro.WMS.Desktop.DataAccess;
using XLabs.Forms.Controls;
using System.ComponentModel;
using Xamarin.Essentials;
using System.Net.Http;
using RestSharp.Extensions;
using System.Net.Http.Headers;
using XLabs.Forms;

namespace Evtetro.WMS.Desktop
{
#pragma warning disable SA1600 // Elements must be documented

    public partial class MainForm : ContentPage, ISynchronizeInvoke
    {
        public void InitializeToolbarItems(DesktopForms f)
        {
            // These names are compared exactly and case-sensitively. "ESC" is skipped, but "esc"
            // would get a menu item.
            var buttons = new List<string>() { "ESC", "F1", "F2", "F3", "F4", "F8", "Enter", "Lookup" };

            // The toolbar must already hold at least one item. On an empty collection,
            // RemoveAt(Count - 1) becomes RemoveAt(-1) and throws.
            DesktopClient.CurrentApplication.ToolbarItems.RemoveAt(DesktopClient.CurrentApplication.ToolbarItems.Count - 1);
            DesktopClient.CurrentApplication.ToolbarItems.Add(new ToolbarItem()
            {
                Text = "More",
                Order = ToolbarItemOrder.Primary,
                Icon = "more_enabled.png",
                Command = new Command(() =>
                {
                    RebuildToolbarItems(f);
                })
            });

            // Actions are visited in the order FastReverse yields them, and each one is appended
            // in that order.
            foreach (var naction in f.Actions.FastReverse())
            {
                if (!buttons.Any(b => b == naction.Name))
                {
                    // Names starting with "key" (any case) appear only while a scanner is
                    // attached. For example, "KeyF5" is dropped when DesktopClient.ScannerAttached
                    // is false.
                    if ((naction.Name.ToLower().StartsWith("key") && DesktopClient.ScannerAttached) || !naction.Name.ToLower().StartsWith("key"))
                    {
                        // These prefixes are case-insensitive. So "Enter Qty" or "Scan Each Item"
                        // is left off even though it doesn't exactly match an entry in buttons.
                        if (!naction.Name.ToLower().StartsWith("enter") && !naction.Name.ToLower().StartsWith("lookup")
                            && !naction.Name.ToLower().StartsWith("scan each"))
                        {
                            DesktopClient.CurrentApplication.ToolbarItems.Add(new ToolbarItem()
                            {
                                Text = string.IsNullOrEmpty(naction.ButtonText) ? naction.Name : naction.ButtonText,
                                Icon = BuildToolbarIcon(naction.Name, naction.Background?.Source as FileImageSource),
                                Order = ToolbarItemOrder.Secondary,
                                Command = new Command(() =>
                                {
                                    // A tap made while the application is busy, or has no current
                                    // application, does nothing and gives no feedback.
                                    if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                    {
                                        RebuildToolbarItems(f);
                                        naction.doAction();
                                    }
                                })
                            });
                        }
                    }
                }
            }

            // Context actions are optional. Unlike form actions, any "key" action here is left out
            // whether or not a scanner is attached.
            if (f.ContextActions != null)
            {
                foreach (var caction in f.ContextActions.FastReverse())
                {
                    if (!buttons.Any(b => b == caction.Name) && !caction.Name.ToLower().StartsWith("key"))
                    {
                        FileImageSource fileImageSource = new FileImageSource();

                        // An explicit Background image wins. Without one, only delete-style texts
                        // get the trash icon, and every other item has no icon.
                        if (caction.Background == null)
                        {
                            // The check is case-insensitive. "Delete Line" and "del row" both
                            // match, but "Deleted" also matches because Contains is used.
                            if (!string.IsNullOrEmpty(caction.ButtonText) && (caction.ButtonText.ToLower().Contains("delete") || caction.ButtonText.ToLower().StartsWith("del ")))
                            {
                                fileImageSource = "trash.png";
                            }
                            else
                            {
                                fileImageSource = null;
                            }
                        }
                        else
                        {
                            fileImageSource = caction.Background.Source as FileImageSource;
                        }

                        // ButtonText is preferred and Name is the fallback, so the menu never
                        // shows an empty label when Name is set.
                        var buttonText = string.IsNullOrEmpty(caction.ButtonText) ? caction.Name : caction.ButtonText;

                        // Replace is case-sensitive. "Delete Line" becomes "Line", but "delete
                        // line" keeps its full text while still getting the trash icon.
                        if (buttonText.Contains("Delete"))
                        {
                            buttonText = buttonText.Replace("Delete", "").Trim();
                        }

                        if (buttonText.Contains("Delete"))
                        {
                            buttonText = buttonText.Replace("Delete", "").Trim();
                        }

                        DesktopClient.CurrentApplication.ToolbarItems.Add(new ToolbarItem()
                        {
                            Text = buttonText,
                            Icon = fileImageSource,
                            Order = ToolbarItemOrder.Secondary,
                            Command = new Command(() =>
                            {
                                if (DesktopClient.CurrentApplication != null && !DesktopClient.CurrentApplication.IsBusy)
                                {
                                    RebuildToolbarItems(f);
                                    caction.doAction();
                                }
                            })
                        });
                    }
                }
            }
        }
    }
}
