// Stand-in for Windows Phone's pages and navigation (Microsoft.Phone.Controls, System.Windows.Navigation):
// the frame creates each page from the app's embedded XAML and keeps the back stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return BackStack.Count > 0; }
        }

        /// <summary>
        /// This runs synchronously: the old page's OnNavigatedFrom, the new page's OnNavigatedTo
        /// and Navigated all happen before it returns, whereas Silverlight navigates
        /// asynchronously.
        /// </summary>
        public void Navigate(Uri source)
        {
            string[] Parts = source.OriginalString.Split('?', 2);
            Assembly App = Application.Current.GetType().Assembly;
            XElement Xaml = XamlLoader.Read(App, Parts[0].TrimStart('/'));
            if (Xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs(new InvalidOperationException("No page at " + Parts[0])));
                return;
            }

            PhoneApplicationPage Page = (PhoneApplicationPage)Activator.CreateInstance(XamlLoader.ClassOf(App, Xaml));
            Page.NavigationService = new NavigationService(this);
            Page.NavigationContext = new NavigationContext((Parts.Length > 1 ? Parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(P => P.Split('=', 2)).ToDictionary(P => Uri.UnescapeDataString(P[0]), P => Uri.UnescapeDataString(P.Length > 1 ? P[1] : "")));
            if (Content is PhoneApplicationPage Old)
                BackStack.Push(Old);
            Show(Page);
        }

        public void GoBack()
        {
            Show(BackStack.Pop());
        }

        private void Show(PhoneApplicationPage page)
        {
            NavigationEventArgs E = new NavigationEventArgs(page);
            (Content as PhoneApplicationPage)?.OnNavigatedFrom(E);
            Content = page;
            page.OnNavigatedTo(E);
            Navigated?.Invoke(this, E);
        }

        // Member variables
        private readonly Stack<PhoneApplicationPage> BackStack = new Stack<PhoneApplicationPage>();
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { Frame = frame; }

        public bool Navigate(Uri source)
        {
            Frame.Navigate(source);
            // This is always true here; Silverlight's NavigationService returns whether the
            // navigation started.
            return true;
        }

        public void GoBack()
        {
            Frame.GoBack();
        }

        // Member variables
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame Frame;
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }

        public IDictionary<string, string> QueryString { get; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content) { Content = content; }

        public object Content { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
