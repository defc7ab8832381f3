// Stands in for the Android device: the renderer's part of the platform (pages enabled, focus granted), the app's property store and the HTTP watch.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
    // What Android's renderers do for the elements: a rendered page is platform-enabled (its
    // alerts are shown), a focus request moves the focus to the element that asked, and a pushed
    // page slides in for a moment.
    static class Platform
    {
        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        static readonly ConditionalWeakTable<Element, object> attached = new ConditionalWeakTable<Element, object>();
        static Application application;

        public static VisualElement Focused { get; private set; }

        public static void Attach(Application app)
        {
            if (app == null)
                return;
            if (application != app)
            {
                application = app;
                app.DescendantAdded += (s, e) => Attach(e.Element);
                app.ModalPushed += (s, e) => { Attach(e.Modal); ((IPageController)e.Modal).SendAppearing(); };
                // As Android's platform does: the page under a modal disappears while it shows and
                // appears again when it is popped.
                app.ModalPushing += (s, e) => ((IPageController)Shown(app)).SendDisappearing();
                app.ModalPopped += (s, e) =>
                {
                    ((IPageController)e.Modal).SendDisappearing();
                    ((IPageController)Shown(app)).SendAppearing();
                };
            }
            if (app.MainPage != null)
            {
                Attach(app.MainPage);
                foreach (var modal in app.MainPage.Navigation.ModalStack)
                    Attach(modal);
            }
        }

        // The page on screen: the top modal, else the main page, down through its current pages.
        static Page Shown(Application app)
        {
            var modals = app.MainPage.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        static void Attach(Element element)
        {
            if (!attached.TryGetValue(element, out _))
            {
                attached.Add(element, null);
                if (element is VisualElement visual)
                {
                    visual.FocusChangeRequested += FocusChangeRequested;
                    if (element is Page)
                        isPlatformEnabled.SetValue(visual, true);
                    // The renderer's push finishes when its page transition has run.
                    if (element is INavigationPageController navigation)
                        navigation.PushRequested += (s, e) => e.Task = Task.Delay(e.Animated ? 250 : 0).ContinueWith(t => true);
                    // The page on top appears, the one it covers or replaces disappears.
                    if (element is NavigationPage pages)
                    {
                        pages.Pushed += (s, e) =>
                        {
                            var stack = pages.Navigation.NavigationStack;
                            if (stack.Count > 1)
                                ((IPageController)stack[stack.Count - 2]).SendDisappearing();
                            ((IPageController)e.Page).SendAppearing();
                        };
                        pages.Popped += (s, e) =>
                        {
                            ((IPageController)e.Page).SendDisappearing();
                            ((IPageController)pages.CurrentPage).SendAppearing();
                        };
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Attach(child);
        }

        static void FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus)
            {
                if (!element.IsEnabled)
                    return;
                if (Focused != null && Focused != element)
                    Unfocus(Focused);
                Focused = element;
                ((IVisualElementController)element).SetValueFromRenderer(isFocusedKey, true);
            }
            else
            {
                Unfocus(element);
            }
            e.Result = true;
        }

        static void Unfocus(VisualElement element)
        {
            if (Focused == element)
                Focused = null;
            ((IVisualElementController)element).SetValueFromRenderer(isFocusedKey, false);
        }

        // Touching an entry gives it the focus, as a tap on the screen would.
        public static void RequestFocus(VisualElement element)
        {
            if (!element.IsFocused)
                element.Focus();
        }
    }

    // Application.Properties kept in the app's local data folder, as Android's platform does.
    class PropertyStore : IDeserializer
    {
        static string FileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms");

        static readonly Type[] knownTypes = { typeof(bool), typeof(int), typeof(long), typeof(double), typeof(float), typeof(decimal), typeof(string), typeof(DateTime) };

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            if (File.Exists(FileName))
            {
                try
                {
                    using (var stream = File.OpenRead(FileName))
                        result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes).ReadObject(stream);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Could not read the property store: " + e.Message);
                }
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (var stream = File.Create(FileName))
                new DataContractSerializer(typeof(Dictionary<string, object>), knownTypes).WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    // Counts the app's HTTP requests in flight (HttpClient and HttpWebRequest both report here);
    // the SignalR long poll, which is always open, is left out.
    class HttpTracker : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly ConcurrentDictionary<Guid, string> pending = new ConcurrentDictionary<Guid, string>();

        public static int Pending => pending.Count;

        public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpTracker());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            var payload = value.Value;
            var id = (Guid)payload.GetType().GetProperty("LoggingRequestId").GetValue(payload);
            if (value.Key == "System.Net.Http.Request")
            {
                var request = (System.Net.Http.HttpRequestMessage)payload.GetType().GetProperty("Request").GetValue(payload);
                var uri = request?.RequestUri?.ToString() ?? "";
                if (!uri.Contains("/signalr/poll") && !uri.Contains("/signalr/connect"))
                    pending[id] = uri;
            }
            else
            {
                pending.TryRemove(id, out _);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
