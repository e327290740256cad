// Stand-in for Xamarin.Forms' Android platform: Forms.Init, FormsAppCompatActivity and the image
// renderer base that SolnoNix.Droid's ImageExRenderer derives from. Forms.Init gives Forms its platform
// services (RuntimePlatform "Android", idiom Phone, one phone-sized screen, the main loop of Phone
// for timers, BeginInvokeOnMainThread and the animation ticker), starts Forms' pending-layout queue
// afresh as a new process would, and registers the renderers and dependencies of the loaded
// assemblies. LoadApplication shows the app's MainPage; each page shown
// is laid out to the screen, sent Appearing (the page it covers Disappearing) and printed with its
// visible labels. Application.Properties live in a file in the app's data folder; alerts are
// printed and answered from Phone.Answers (cancel when it is empty); opened URIs are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.Deserializer))]
[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ResourcesProvider))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>The screen in device-independent units: a 1080 x 1920 phone at density 3.</summary>
        internal static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);

        public static void Init(Context activity, Bundle bundle)
        {
            // Forms' own state starts afresh, as in a new process: a relayout that a quit app had
            // queued would hold Layout's flag, and no later layout change would be resolved.
            typeof(Layout).GetField("s_relayoutInProgress", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(Layout).GetField("s_resolutionList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new List<KeyValuePair<Layout, int>>());
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new Platform.Android.PhoneTicker());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application m_Application;

        protected void LoadApplication(Application application)
        {
            m_Application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                var answer = global::Android.Phone.Answers.TryDequeue(out var a) && a && alert.Accept != null;
                Console.WriteLine("alert: " + alert.Title + " | " + alert.Message + " | " + alert.Accept + " / " + alert.Cancel + " -> " + (answer ? alert.Accept : alert.Cancel));
                global::Android.Phone.Post(() => alert.SetResult(answer));
            });
            var main = application.MainPage;
            if (main is INavigationPageController nav)
            {
                nav.PushRequested += (s, e) => e.Task = Switch(e.Page);
                nav.PopRequested += (s, e) => e.Task = Switch(nav.Peek(1));
                nav.PopToRootRequested += (s, e) => e.Task = Switch(e.Page);
            }
            main.IsPlatformEnabled = true;
            main.Layout(Forms.Screen);
            Show((main as IPageContainer<Page>)?.CurrentPage ?? main);
        }

        protected override void OnStart()
        {
            base.OnStart();
            m_Application.SendStart();
        }

        /// <summary>Back goes to the app first (NavigationPage pops); with nothing to pop the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (m_Application.MainPage.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        internal void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }

        /// <summary>The page on screen.</summary>
        internal static Page Shown { get; private set; }

        /// <summary>Navigation's part, done on the main loop as Android's transaction is: the navigation waits for it.</summary>
        static Task<bool> Switch(Page page)
        {
            var done = new TaskCompletionSource<bool>();
            global::Android.Phone.Post(() =>
            {
                if (page != Shown)
                {
                    Shown?.SendDisappearing();
                    Show(page);
                }
                done.SetResult(true);
            });
            return done.Task;
        }

        static void Show(Page page)
        {
            Shown = page;
            page.IsPlatformEnabled = true;
            // A renderer puts each element of the page on the platform, so Forms lays out what changes.
            foreach (var e in page.Descendants())
                Enable(page, new ElementEventArgs(e));
            page.DescendantAdded -= Enable;
            page.DescendantAdded += Enable;
            page.Layout(Forms.Screen);
            page.SendAppearing();
            // Printed once what the page queued on appearing has run.
            global::Android.Phone.Post(() => Console.WriteLine(Describe(page)));
        }

        /// <summary>The page's line: its type and visible labels.</summary>
        internal static string Describe(Page page)
        {
            return "page: " + page.GetType().Name + string.Concat(Labels(page).Select(t => " | " + t));
        }

        static void Enable(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement v)
                v.IsPlatformEnabled = true;
        }

        static IEnumerable<string> Labels(Element element)
        {
            if (element is VisualElement v && !v.IsVisible)
                return Enumerable.Empty<string>();
            var own = element is Label label && !string.IsNullOrEmpty(label.Text) ? new[] { label.Text } : Enumerable.Empty<string>();
            return own.Concat(((IElementController)element).LogicalChildren.SelectMany(Labels));
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            Element = (TElement)element;
        }
    }

    public class ImageRenderer : VisualElementRenderer<Image>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>Application.Properties, kept in PropertyStore.forms in the app's data folder.</summary>
    class Deserializer : IDeserializer
    {
        static string PropertyStore => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");

        static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(PropertyStore))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (var stream = File.OpenRead(PropertyStore))
                return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(PropertyStore))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Forms.Screen.Width * ScalingFactor, Forms.Screen.Height * ScalingFactor);
        public override Size ScaledScreenSize => Forms.Screen.Size;
        public override double ScalingFactor => 3;
    }

    /// <summary>The animation ticker: a frame every 16 ms on the main loop while animations run.</summary>
    class PhoneTicker : Ticker
    {
        bool m_On, m_Queued;

        protected override void EnableTimer()
        {
            m_On = true;
            Queue();
        }

        protected override void DisableTimer()
        {
            m_On = false;
        }

        void Queue()
        {
            if (m_Queued)
                return;
            m_Queued = true;
            global::Android.Phone.Post(() =>
            {
                m_Queued = false;
                if (!m_On)
                    return;
                SendSignals();
                if (m_On)
                    Queue();
            }, 16);
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !global::Android.Phone.OnMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            global::Android.Phone.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>Android's named font sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Task.FromException<Stream>(new NotSupportedException("no network on the stand-in: " + uri));
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("open uri: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            global::Android.Phone.Post(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, (int)interval.TotalMilliseconds);
        }

        public void QuitApplication()
        {
            global::Android.Phone.Quit();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest();
        }
    }
}
