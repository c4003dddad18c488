/*
 * Attached Html property for WebBrowser. Setting or binding a string to it makes the browser
 * display that markup, while a null or empty string disables the browser instead.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScrumBoard.View
{
    /// <summary>
    /// Simulating the missing HTML display property of WebBrowser
    /// </summary>
    /// <remarks>
    /// http://stackoverflow.com/questions/2245725/wpf-webbrowser-control-content-issue
    /// </remarks>
    internal class WebBrowserHelper
    {
        // Using a DependencyProperty as the backing store for Html.  
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(WebBrowserHelper), new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// Runs when the attached value changes on any element.
        /// </summary>
        static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On elements that are not a WebBrowser the change is ignored.
            WebBrowser webBrowser = d as WebBrowser;

            if (webBrowser != null)
            {
                string html = e.NewValue as string;
                // The browser is only disabled here and not navigated, so it keeps showing
                // whatever it displayed before.
                if (html == null || html == "")
                {
                    webBrowser.IsEnabled = false;
                    return;
                }
                webBrowser.IsEnabled = true;
                webBrowser.NavigateToString(e.NewValue as string);
            }
        }
    }
}
