// Stand-in for a browser engine: Mono's WebBrowser has none on this machine (it looks for Gecko,
// which Debian does not ship). With MONO_BROWSER_ENGINE=webkit, Mono loads this assembly from the
// program's folder and creates Mono.WebKit.WebBrowser. It fetches each page for real and reports
// the navigation as an engine would, ending on about:neterror when the fetch fails; it draws
// nothing, so the page area stays blank. Every member that navigation does not need does nothing.
using System;
using System.Net;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private SynchronizationContext context;
        private IDocument document;

        public bool Load(IntPtr handle, int width, int height)
        {
            context = SynchronizationContext.Current;
            return true;
        }

        public void Go(string url)
        {
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, null));
            ThreadPool.QueueUserWorkItem(state =>
            {
                string loaded = url;
                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadString(url);
                    }
                }
                catch (System.Exception)
                {
                    loaded = "about:neterror";
                }

                context.Post(posted =>
                {
                    document = (IDocument)new DocumentProxy(loaded).GetTransparentProxy();
                    LoadCommited?.Invoke(this, new LoadCommitedEventArgs(loaded));
                    LoadFinished?.Invoke(this, new LoadFinishedEventArgs(loaded));
                }, null);
            });
        }

        /// <summary>
        /// The load flags are ignored here, and every call fetches the page as the one-argument Go
        /// does; a real engine applies them to the navigation.
        /// </summary>
        public void Go(string url, LoadFlags flags) => Go(url);

        public IDocument Document => document;
        public INavigation Navigation => this;
        public bool Initialized => context != null;
        public IWindow Window => null;
        public bool Offline { get; set; }
        /// <summary>
        /// CanGoBack and CanGoForward stay false and HistoryCount stays 0 however many pages were
        /// loaded, unlike a real engine, which keeps a history of its navigations. Back and Forward
        /// controls that depend on these never enable.
        /// </summary>
        public bool CanGoBack => false;
        public bool CanGoForward => false;
        public int HistoryCount => 0;

        public void Activate() { }
        public void Deactivate() { }
        public void ExecuteScript(string script) { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Render(byte[] data) { }
        public void Render(string html) { }
        public void Render(string html, string uri, string contentType) { }
        public void Resize(int width, int height) { }
        public void Shutdown() { }
        public bool Back() => false;
        public bool Forward() => false;
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
        public void Home() { }
        public void Reload() { }
        public void Reload(ReloadOption option) { }
        public void Stop() { }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
#pragma warning disable CS0067 // events that this engine never raises
        public event AlertEventHandler Alert;
        public event ContextMenuEventHandler ContextMenuShown;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event EventHandler Focus;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event NavigationRequestedEventHandler NavigationRequested;
        public event ProgressChangedEventHandler ProgressChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event StatusChangedEventHandler StatusChanged;
#pragma warning restore CS0067

        /// <summary>
        /// The loaded document: its Url is the address that was loaded, and every other member
        /// returns its type's default.
        /// </summary>
        private class DocumentProxy : RealProxy
        {
            private readonly string url;

            public DocumentProxy(string url) : base(typeof(IDocument))
            {
                this.url = url;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object result = null;
                if (call.MethodName == "get_Url")
                {
                    result = url;
                }
                else if (returnType.IsValueType && returnType != typeof(void))
                {
                    result = Activator.CreateInstance(returnType);
                }

                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
