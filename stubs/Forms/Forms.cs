// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsApplicationActivity): runs Forms headless on the stand-in
// host's main thread, shows the application's pages (the text phone prints them) and keeps their modal stack and alerts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HostPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, HostResources>();
        }

        class HostResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HostTicker : Ticker
        {
            // Nothing is drawn here, so an animation ends as soon as it starts.
            protected override void EnableTimer() => Host.Main.Post(SendFinish);
            protected override void DisableTimer() { }
        }

        class HostPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Host.Main.IsCurrent;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Host.Main.Post(action);
            public Ticker CreateTicker() => new HostTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input.GetHashCode().ToString("x");
            public string GetMD5Hash(string input) => GetHash(input);
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromException<Stream>(new NotSupportedException(uri.ToString()));
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Host.Print("[open] " + uri.OriginalString);
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            // As a posted delay on Android: a delay already past runs at once; the callback runs again while it answers true.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var due = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
                Timer timer = null;
                timer = new Timer(_ => Host.Main.Post(() =>
                {
                    if (callback())
                        timer.Change(due, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                Host.Keep(timer);
                timer.Change(due, Timeout.InfiniteTimeSpan);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that shows a Forms application: the shown page, its modal stack and the alerts not yet answered.</summary>
    public class FormsApplicationActivity : global::Android.App.Activity, INavigation
    {
        readonly List<Page> modals = new List<Page>();
        Application application;

        /// <summary>The page shown: the top modal page, else MainPage (popups are above it).</summary>
        public Page CurrentPage => modals.LastOrDefault() ?? application?.MainPage;

        /// <summary>Alerts shown and not yet answered, oldest first.</summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public void LoadApplication(Application app)
        {
            application = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
            app.NavigationProxy.Inner = this;
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == "MainPage")
                    Hide();
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "MainPage")
                    Show(app.MainPage);
            };
            Show(app.MainPage);
        }

        // Setting MainPage empties the modal stack, as Android's platform does.
        void Hide()
        {
            foreach (var page in modals.AsEnumerable().Reverse())
                page.SendDisappearing();
            modals.Clear();
            application.MainPage?.SendDisappearing();
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        /// <summary>The hardware back key: the page shown handles it, and a modal page that does not is popped.</summary>
        public void BackPressed()
        {
            var page = CurrentPage;
            if (!page.SendBackButtonPressed() && page != application.MainPage && modals.Contains(page))
                application.NavigationProxy.PopModalAsync();
        }

        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            modals.Add(page);
            Show(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals.LastOrDefault();
            if (page != null)
            {
                modals.Remove(page);
                page.SendDisappearing();
            }
            return Task.FromResult(page);
        }

        static Exception NoNavigationPage() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();
        public Task<Page> PopAsync() => throw NoNavigationPage();
        public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();
        public Task PopToRootAsync() => throw NoNavigationPage();
        public Task PopToRootAsync(bool animated) => throw NoNavigationPage();
        public Task PushAsync(Page page) => throw NoNavigationPage();
        public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();
        public void RemovePage(Page page) => throw NoNavigationPage();
    }
}
