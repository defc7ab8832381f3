// Stand-in for Acr.UserDialogs: each dialog is handed to a console that the device program supplies.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        DecimalNumber,
        Password
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Placeholder { get; set; }
        public InputType InputType { get; set; }

        public PromptConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public PromptConfig SetPlaceholder(string placeholder)
        {
            Placeholder = placeholder;
            return this;
        }

        public PromptConfig SetInputMode(InputType inputType)
        {
            InputType = inputType;
            return this;
        }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; private set; }
        public string Text { get; private set; }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool AutoShow { get; set; } = true;
        public bool IsDeterministic { get; set; }
        public Action OnCancel { get; set; }
        public string CancelText { get; set; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    /// <summary>
    /// A progress dialog; every change is reported to the dialog console. Cancel is the operator
    /// pressing its cancel button.
    /// </summary>
    public class ProgressDialog : IProgressDialog
    {
        private readonly ProgressDialogConfig _config;
        private string _title;
        private int _percentComplete;

        public ProgressDialog(ProgressDialogConfig config)
        {
            _config = config;
            _title = config.Title;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; Changed(); }
        }

        public int PercentComplete
        {
            get { return _percentComplete; }
            set { _percentComplete = value; Changed(); }
        }

        public bool IsDeterministic
        {
            get { return _config.IsDeterministic; }
        }

        public string CancelText
        {
            get { return _config.OnCancel == null ? null : _config.CancelText; }
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
            Changed();
        }

        public void Hide()
        {
            IsShowing = false;
            Changed();
        }

        public void Cancel()
        {
            Hide();
            _config.OnCancel?.Invoke();
        }

        public void Dispose()
        {
            if (IsShowing)
                Hide();
        }

        private void Changed()
        {
            // Every change goes to DialogConsole as text, and no native dialog is drawn.
            UserDialogs.DialogConsole.Progress(this);
        }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(PromptConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
        IProgressDialog Progress(ProgressDialogConfig config);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null);
        void Toast(string message, TimeSpan? dismissTimer = null);
    }

    /// <summary>
    /// Shows the dialogs and returns the operator's answers. Loading gets the loading text, or null
    /// when the loading dialog closes.
    /// </summary>
    public interface IDialogConsole
    {
        Task Alert(string title, string message, string okText);
        Task<bool> Confirm(string title, string message, string okText, string cancelText);
        Task<string> ActionSheet(string title, string cancel, string destructive, string[] buttons);
        Task<PromptResult> Prompt(PromptConfig config);
        void Loading(string title);
        void Progress(ProgressDialog dialog);
        void Toast(string message, TimeSpan duration);
    }

    /// <summary>
    /// The console used until the device program sets its own: it prints each dialog and answers
    /// it with its cancel choice (OK for an alert).
    /// </summary>
    public class DefaultDialogConsole : IDialogConsole
    {
        public Task Alert(string title, string message, string okText)
        {
            Console.WriteLine("[alert] {0}: {1} -> {2}", title, message, okText);
            return Task.CompletedTask;
        }

        public Task<bool> Confirm(string title, string message, string okText, string cancelText)
        {
            Console.WriteLine("[confirm] {0}: {1} -> {2}", title, message, cancelText);
            return Task.FromResult(false);
        }

        public Task<string> ActionSheet(string title, string cancel, string destructive, string[] buttons)
        {
            Console.WriteLine("[action sheet] {0}: {1} -> {2}", title, string.Join(" | ", buttons), cancel);
            return Task.FromResult(cancel);
        }

        public Task<PromptResult> Prompt(PromptConfig config)
        {
            Console.WriteLine("[prompt] {0} ({1}) -> cancelled", config.Title, config.Placeholder);
            return Task.FromResult(new PromptResult(false, string.Empty));
        }

        public void Loading(string title)
        {
            Console.WriteLine(title == null ? "[loading closed]" : "[loading] " + title);
        }

        public void Progress(ProgressDialog dialog)
        {
            Console.WriteLine(dialog.IsShowing ? string.Format("[progress] {0} {1}%", dialog.Title, dialog.PercentComplete) : "[progress closed]");
        }

        public void Toast(string message, TimeSpan duration)
        {
            Console.WriteLine("[toast] " + message);
        }
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public static IDialogConsole DialogConsole { get; set; } = new DefaultDialogConsole();

        public static Func<Android.App.Activity> TopActivity { get; private set; }

        /// <summary>
        /// TopActivity is only stored, and no dialog here uses it.
        /// </summary>
        public static void Init(Func<Android.App.Activity> topActivity)
        {
            TopActivity = topActivity;
            Instance = new UserDialogs();
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return DialogConsole.Alert(title, message, okText ?? "OK");
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            return DialogConsole.Confirm(title, message, okText ?? "OK", cancelText ?? "Cancel");
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            // cancelToken is ignored, so cancelling it never closes the sheet.
            return DialogConsole.ActionSheet(title, cancel, destructive, buttons);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config)
        {
            return DialogConsole.Prompt(config);
        }

        public void ShowLoading(string title = null)
        {
            DialogConsole.Loading(title ?? "Loading");
        }

        public void HideLoading()
        {
            DialogConsole.Loading(null);
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            var dialog = new ProgressDialog(config);
            if (config.AutoShow)
                dialog.Show();
            return dialog;
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null)
        {
            return Progress(new ProgressDialogConfig { Title = title, OnCancel = onCancel, CancelText = cancelText ?? "Cancel" });
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            DialogConsole.Toast(message, dismissTimer ?? TimeSpan.FromSeconds(3));
        }
    }
}
