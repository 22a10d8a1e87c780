/*
 * Adds a NavigateError event to the WinForms WebBrowser. When the control builds its event sink, a
 * private helper object is attached to the ActiveX browser as a DWebBrowserEvents2 sink. The
 * browser calls the helper's NavigateError, which wraps the URL in
 * WebBrowserNavigateErrorEventArgs and raises the event through OnNavigateError. DetachSink cuts
 * that connection before the base sink is detached.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelveFen.WebBrowserExtensibility
{
    /// <summary>
    /// A WebBrowser that also raises NavigateError. On Windows the event comes from Internet
    /// Explorer's DWebBrowserEvents2 connection point, which is joined in CreateSink.
    /// </summary>
    public class WebBrowser2 : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;
        private WebBrowser2EventHelper helper;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            helper = new WebBrowser2EventHelper(this);
            // The cookie keeps the connection so that DetachSink can disconnect it. A later
            // CreateSink replaces both the helper and the cookie.
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, helper, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // DetachSink may run when no connection exists. Clearing cookie makes a second detach
            // do nothing.
            if (cookie != null)
            {
                cookie.Disconnect();
                cookie = null;
            }

            base.DetachSink();
        }

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        /// <summary>
        /// StandardOleMarshalObject replaces the free-threaded marshaler with standard OLE
        /// marshaling, so the browser's calls reach the helper through the apartment that created
        /// it.
        /// </summary>
        private class WebBrowser2EventHelper : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowser2 parent;

            public WebBrowser2EventHelper(WebBrowser2 parent)
            {
                this.parent = parent;
            }

            public void NavigateError(object pDisp, ref object URL, ref object frame, ref object statusCode, ref bool cancel)
            {
                // Only the URL is passed on, cast to string. The frame, statusCode and cancel
                // arguments are not read or set, so a handler cannot cancel the navigation.
                parent.OnNavigateError(new WebBrowserNavigateErrorEventArgs((string)URL));
            }
        }
    }

    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(string Url)
        {
            this.Url = Url;
        }

        public string Url { get; }
    }

    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The event is dispatched through IDispatch by this ID, so it must match the ID the
        /// browser gives NavigateError. Other events of the interface have no method here.
        /// </summary>
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }
}
