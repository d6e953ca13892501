// Stand-in for MAUI's iOS app delegate and platform (handlers, dispatcher, alerts). It builds the
// app through CreateMauiApp(), creates its window, gives each window, page and web view a handler
// (a web view's platform view is the stand-in WKWebView) and answers alerts with the button that
// the person types. It renders nothing.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using UIKit;
using WebKit;

namespace Microsoft.Maui;

public abstract class MauiUIApplicationDelegate : IMauiContext, IKeyedServiceProvider
{
    const string displayAlertKey = "Microsoft.Maui.Controls.DisplayAlert";

    TaskCompletionSource<bool> pendingAlert;
    string pendingAccept;

    protected abstract MauiApp CreateMauiApp();

    public IServiceProvider Services => this;
    public IMauiHandlersFactory Handlers => app.Services.GetRequiredService<IMauiHandlersFactory>();
    Window window;

    MauiApp app;

    public virtual bool FinishedLaunching(UIApplication application)
    {
        // iOS gives every app its Library folder.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
        DispatcherProvider.SetCurrent(new StandInDispatcher());
        app = CreateMauiApp();
        window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(new ActivationState(this));
        attach(window);
        foreach (var element in ((IVisualTreeElement)window).GetVisualTreeDescendants().OfType<Element>()) attach(element);
        window.DescendantAdded += (sender, e) => attach(e.Element);
        return true;
    }

    void attach(Element element)
    {
        if (element.Handler != null) return;
        IElementHandler handler = element switch
        {
            Window => new StandInWindowHandler(),
            WebView => new StandInWebViewHandler(),
            NavigationPage => new StandInNavigationHandler(),
            ContentPage => new StandInPageHandler(),
            _ => null
        };
        if (handler == null) return;
        handler.SetMauiContext(this);
        element.Handler = handler;
    }

    // The page on screen: the top modal page, else the window's page, through navigation pages.
    internal Page CurrentPage
    {
        get
        {
            var page = window.Navigation.ModalStack.LastOrDefault() ?? window.Page;
            while (page is NavigationPage navigation && navigation.CurrentPage != null) page = navigation.CurrentPage;
            return page;
        }
    }

    // One typed line: the button of the alert shown, what a script returns, or where the page goes.
    internal void type(string line)
    {
        var arrow = line.IndexOf(" => ");
        if (pendingAlert != null)
        {
            var alert = pendingAlert;
            pendingAlert = null;
            alert.SetResult(line == pendingAccept);
        }
        else if (arrow > 0)
        {
            WKWebView.scripts[line.Substring(0, arrow).Trim()] = line.Substring(arrow + 4).Trim();
        }
        else
        {
            var webView = ((IVisualTreeElement)CurrentPage).GetVisualTreeDescendants().OfType<WebView>().FirstOrDefault();
            (webView?.Handler?.PlatformView as WKWebView)?.navigate(line);
        }
    }

    Task<bool> showAlert(Page page, AlertArguments alert)
    {
        UIApplication.log($"alert \"{alert.Title}\": {alert.Message} [{alert.Accept} | {alert.Cancel}]");
        pendingAccept = alert.Accept;
        pendingAlert = new TaskCompletionSource<bool>();
        return pendingAlert.Task;
    }

    public object GetService(Type serviceType) => app.Services.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey)
    {
        if (displayAlertKey.Equals(serviceKey)) return (Func<Page, AlertArguments, Task<bool>>)showAlert;
        return (app.Services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
    }

    public object GetRequiredKeyedService(Type serviceType, object serviceKey)
    {
        return GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
    }
}

class StandInWindowHandler : WindowHandler
{
    protected override object CreatePlatformElement() => UIApplication.SharedApplication.KeyWindow;
}

class StandInPageHandler : PageHandler
{
    protected override object CreatePlatformView() => new UIViewController();
}

// Shows each navigation at once.
class StandInNavigationHandler : NavigationViewHandler
{
    static readonly CommandMapper<IStackNavigationView, StandInNavigationHandler> commands = new(NavigationViewHandler.CommandMapper)
    {
        [nameof(IStackNavigation.RequestNavigation)] = (handler, view, args) => view.NavigationFinished(((NavigationRequest)args).NavigationStack)
    };

    public StandInNavigationHandler() : base(NavigationViewHandler.Mapper, commands) { }

    protected override object CreatePlatformView() => new UIViewController();
}

class StandInWebViewHandler : WebViewHandler
{
    static readonly PropertyMapper<IWebView, StandInWebViewHandler> mapper = new(WebViewHandler.Mapper)
    {
        [nameof(IWebView.Source)] = (handler, view) => view.Source?.Load((WKWebView)handler.PlatformView)
    };

    static readonly CommandMapper<IWebView, StandInWebViewHandler> commands = new(WebViewHandler.CommandMapper)
    {
        [nameof(IWebView.Reload)] = (handler, view, args) => ((WKWebView)handler.PlatformView).Reload(),
        [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, args) =>
        {
            var request = (EvaluateJavaScriptAsyncRequest)args;
            request.SetResult(((WKWebView)handler.PlatformView).evaluateJavaScript(request.Script));
        }
    };

    public StandInWebViewHandler() : base(mapper, commands) { }

    protected override object CreatePlatformView() => new WKWebView(VirtualView);
}

// The main thread's dispatcher: this host runs each call where it is made.
class StandInDispatcher : IDispatcherProvider, IDispatcher
{
    public IDispatcher GetForCurrentThread() => this;

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // The action runs on a thread-pool thread after the delay, unlike MAUI's iOS dispatcher,
        // which runs it on the main thread.
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new StandInTimer();
}

class StandInTimer : IDispatcherTimer
{
    Timer timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler Tick;

    public void Start()
    {
        // Ticks come on a thread-pool timer thread, unlike MAUI's iOS dispatcher timer, which
        // ticks on the main thread.
        timer = new Timer(_ =>
        {
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }, null, Interval, Interval);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }
}
