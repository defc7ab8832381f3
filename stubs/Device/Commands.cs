// Stands in for the Android device: the operator's hands (trigger, keys, touch, back button), one console command each.
using System;
using System.Globalization;
using System.Linq;
using Com.Honeywell.Aidc;
using Evtetro.WMS.Desktop;
using Xamarin.Forms;

namespace Device
{
    static class Commands
    {
        public const string Help = "commands: scan TEXT | type TEXT | enter | tap TEXT | pick N | answer TEXT | back | notification N | wait SECONDS | tree | quit";

        // The app's local notifications, in the order they were sent (numbered from 1 when printed).
        public static readonly System.Collections.Generic.List<Acr.Notifications.Notification> Notifications = new System.Collections.Generic.List<Acr.Notifications.Notification>();

        // How long the next settle lasts at least (wait SECONDS).
        public static int WaitMs;

        // Runs one command on the main thread; returns an error text, or null.
        public static string Execute(string line)
        {
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? "" : line.Substring(space + 1);
            switch (verb)
            {
                case "scan":
                    // A trigger pull on the Honeywell reader: the app gets the read event.
                    return BarcodeReader.ScanAll(arg) ? null : "no scanner reader is claimed";
                case "type":
                    {
                        var entry = FocusedEntry();
                        if (entry == null)
                            return "no entry has the focus";
                        entry.Text = arg;
                        return null;
                    }
                case "enter":
                    {
                        var entry = FocusedEntry();
                        if (entry == null)
                            return "no entry has the focus";
                        // The Enter key: the entry completes, and a field's input box runs its
                        // submit command, as its renderer does.
                        entry.SendCompleted();
                        if (entry is TextBoxExtended box && box.DoAction != null && box.DoAction.CanExecute(null))
                            box.DoAction.Execute(null);
                        return null;
                    }
                case "tap":
                    {
                        var item = Screen.Find(arg);
                        if (item == null)
                            return "nothing to tap named '" + arg + "'";
                        item.Tap();
                        return null;
                    }
                case "pick":
                    {
                        if (!int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                            return "pick needs a row number";
                        if (Dialogs.Top != null && Dialogs.Top.Rows.Count > 0)
                            return Dialogs.Pick(n);
                        if (Screen.List == null)
                            return "no list is open";
                        if (n < 1 || n > Screen.Rows.Count)
                            return "no row " + n;
                        Screen.List.NotifyRowTapped(n - 1, null);
                        return null;
                    }
                case "answer":
                    return Dialogs.Answer(arg);
                case "notification":
                    {
                        // A tap on the notification: Android hands the app's launch intent, with the
                        // notification's MessageID extra, to the running activity.
                        Acr.Notifications.Notification n;
                        lock (Notifications)
                            n = int.TryParse(arg, out var i) && i >= 1 && i <= Notifications.Count ? Notifications[i - 1] : null;
                        if (n == null)
                            return "no notification " + arg;
                        var intent = new Android.Content.Intent("android.intent.action.MAIN").PutExtra("MessageID", n.Id);
                        Program.Activity.PerformPause();
                        Program.Activity.PerformNewIntent(intent);
                        Program.Activity.PerformResume();
                        return null;
                    }
                case "tree":
                    Dump(Screen.Top(), 0);
                    return null;
                case "back":
                    return Back();
                case "wait":
                    {
                        if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                            return "wait needs seconds";
                        WaitMs = (int)(seconds * 1000);
                        return null;
                    }
                default:
                    return "unknown command '" + verb + "'; " + Help;
            }
        }

        static void Dump(Element e, int depth)
        {
            var v = e as VisualElement;
            Program.Write(new string(' ', depth * 2) + e.GetType().Name + (v != null && !v.IsVisible ? " (hidden)" : "") + (e is Label l ? " '" + l.Text + "'" : "") + (e is Image i ? " " + i.Source : "") + (e is Button b ? " '" + b.Text + "'" : ""));
            foreach (var c in ((IElementController)e).LogicalChildren)
                Dump(c, depth + 1);
        }

        static Entry FocusedEntry()
        {
            return Platform.Focused as Entry ?? DesktopClient.activeTextBox;
        }

        // The hardware back button: closes an open dialog, else goes to the page as Android's
        // platform does (modal pages first, then the main page's navigation).
        static string Back()
        {
            if (Dialogs.Top != null)
            {
                Dialogs.CancelTop();
                return null;
            }
            var main = Application.Current?.MainPage;
            if (main == null)
                return "no page";
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                var modal = modals[modals.Count - 1];
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return null;
            }
            if (!main.SendBackButtonPressed())
                return "back on the first page: Android would close the app";
            return null;
        }
    }
}
