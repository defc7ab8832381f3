// Stands in for the Android device: the dialogs it shows (Forms alerts, action sheets, prompts, Acr.UserDialogs), held open until answered at the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    // One open dialog: its text, its choices and what answering it does.
    class OpenDialog
    {
        public string Kind;
        public string Title;
        public string Message;
        public List<string> Buttons = new List<string>();   // choices answered by text
        public List<string> Rows = new List<string>();      // numbered choices (action sheets)
        public string Cancel;
        public bool TakesText;
        public Action<string> Answer;                       // the chosen button/row, or the typed text
        public Action Cancelled;
    }

    static class Dialogs
    {
        public static readonly List<OpenDialog> Open = new List<OpenDialog>();
        public static readonly List<string> Notes = new List<string>();
        public static string Loading;
        public static readonly List<ProgressDialog> Progress = new List<ProgressDialog>();

        public static bool Busy => Loading != null || Progress.Any(p => p.IsShowing);

        public static OpenDialog Top => Open.LastOrDefault();

        /// <summary>
        /// Where the Android platform would draw alerts, action sheets and prompts from the Forms
        /// page signals, these handlers only queue an OpenDialog, and the awaiting page waits until
        /// answer, pick or back resolves it.
        /// </summary>
        public static void Install()
        {
            UserDialogs.DialogConsole = new Console();

            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Dialogs), Page.AlertSignalName, (page, args) =>
            {
                var dialog = new OpenDialog { Kind = "alert", Title = args.Title, Message = args.Message, Cancel = args.Cancel };
                if (args.Accept != null)
                    dialog.Buttons.Add(args.Accept);
                if (args.Cancel != null)
                    dialog.Buttons.Add(args.Cancel);
                dialog.Answer = text => args.SetResult(args.Accept != null && string.Equals(text, args.Accept, StringComparison.OrdinalIgnoreCase));
                dialog.Cancelled = () => args.SetResult(false);
                Open.Add(dialog);
            });

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Dialogs), Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new OpenDialog { Kind = "choose", Title = args.Title, Cancel = args.Cancel };
                if (args.Destruction != null)
                    dialog.Rows.Add(args.Destruction);
                dialog.Rows.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Cancel != null)
                    dialog.Buttons.Add(args.Cancel);
                dialog.Answer = text => args.SetResult(text);
                dialog.Cancelled = () => args.SetResult(args.Cancel);
                Open.Add(dialog);
            });

            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Dialogs), Page.PromptSignalName, (page, args) =>
            {
                var dialog = new OpenDialog { Kind = "prompt", Title = args.Title, Message = args.Message, Cancel = args.Cancel, TakesText = true };
                dialog.Buttons.Add(args.Cancel);
                dialog.Answer = text => args.SetResult(text);
                dialog.Cancelled = () => args.SetResult(null);
                Open.Add(dialog);
            });
        }

        // answer TEXT: a button or row of the top dialog by its text, or the text typed into a prompt.
        public static string Answer(string text)
        {
            var dialog = Top;
            if (dialog == null)
                return "no dialog is open";
            Open.Remove(dialog);
            if (dialog.Cancel != null && string.Equals(text, dialog.Cancel, StringComparison.OrdinalIgnoreCase))
            {
                dialog.Cancelled();
                return null;
            }
            if (dialog.TakesText)
            {
                dialog.Answer(text);
                return null;
            }
            var choice = dialog.Buttons.Concat(dialog.Rows).FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (choice == null)
            {
                Open.Add(dialog);
                return "no choice '" + text + "' in the open dialog";
            }
            dialog.Answer(choice);
            return null;
        }

        // pick N on an action sheet.
        public static string Pick(int n)
        {
            var dialog = Top;
            if (n < 1 || n > dialog.Rows.Count)
                return "no row " + n;
            Open.Remove(dialog);
            dialog.Answer(dialog.Rows[n - 1]);
            return null;
        }

        // Cancels the top dialog (hardware back on a dialog).
        public static void CancelTop()
        {
            var dialog = Top;
            Open.Remove(dialog);
            dialog.Cancelled();
        }

        // Dialogs may be opened from any thread; the list belongs to the main thread.
        static void OnMain(Action action)
        {
            if (Android.OS.MainLooper.IsMainThread)
                action();
            else
                Android.OS.MainLooper.Post(action);
        }

        static void Show(OpenDialog dialog) => OnMain(() => Open.Add(dialog));

        class Console : IDialogConsole
        {
            public Task Alert(string title, string message, string okText)
            {
                var done = new TaskCompletionSource<bool>();
                var dialog = new OpenDialog { Kind = "alert", Title = title, Message = message };
                dialog.Buttons.Add(okText);
                dialog.Answer = _ => done.TrySetResult(true);
                dialog.Cancelled = () => done.TrySetResult(true);
                Show(dialog);
                return done.Task;
            }

            public Task<bool> Confirm(string title, string message, string okText, string cancelText)
            {
                var done = new TaskCompletionSource<bool>();
                var dialog = new OpenDialog { Kind = "confirm", Title = title, Message = message, Cancel = cancelText };
                dialog.Buttons.Add(okText);
                dialog.Buttons.Add(cancelText);
                dialog.Answer = text => done.TrySetResult(string.Equals(text, okText, StringComparison.OrdinalIgnoreCase));
                dialog.Cancelled = () => done.TrySetResult(false);
                Show(dialog);
                return done.Task;
            }

            public Task<string> ActionSheet(string title, string cancel, string destructive, string[] buttons)
            {
                var done = new TaskCompletionSource<string>();
                var dialog = new OpenDialog { Kind = "choose", Title = title, Cancel = cancel };
                if (destructive != null)
                    dialog.Rows.Add(destructive);
                dialog.Rows.AddRange(buttons ?? new string[0]);
                if (cancel != null)
                    dialog.Buttons.Add(cancel);
                dialog.Answer = text => done.TrySetResult(text);
                dialog.Cancelled = () => done.TrySetResult(cancel);
                Show(dialog);
                return done.Task;
            }

            /// <summary>
            /// Of the config only the title and placeholder are read: the cancel choice is always
            /// labelled Cancel, and the placeholder is shown as the message text.
            /// </summary>
            public Task<PromptResult> Prompt(PromptConfig config)
            {
                var done = new TaskCompletionSource<PromptResult>();
                var dialog = new OpenDialog { Kind = "prompt", Title = config.Title, Message = config.Placeholder, Cancel = "Cancel", TakesText = true };
                dialog.Buttons.Add("Cancel");
                dialog.Answer = text => done.TrySetResult(new PromptResult(true, text));
                dialog.Cancelled = () => done.TrySetResult(new PromptResult(false, string.Empty));
                Show(dialog);
                return done.Task;
            }

            public void Loading(string title)
            {
                OnMain(() => Dialogs.Loading = title);
            }

            public void Progress(ProgressDialog dialog)
            {
                OnMain(() => Track(dialog));
            }

            /// <summary>
            /// A progress dialog is dropped from the list only if it is not showing when reported;
            /// Busy reads IsShowing again, so one that hides later stops counting while still
            /// listed.
            /// </summary>
            static void Track(ProgressDialog dialog)
            {
                if (!Dialogs.Progress.Contains(dialog))
                    Dialogs.Progress.Add(dialog);
                if (!dialog.IsShowing)
                    Dialogs.Progress.Remove(dialog);
            }

            /// <summary>
            /// Nothing is shown on screen: the message is only added to Notes, and the duration is
            /// ignored.
            /// </summary>
            public void Toast(string message, TimeSpan duration)
            {
                lock (Notes)
                    Notes.Add("toast: " + message);
            }
        }
    }
}
