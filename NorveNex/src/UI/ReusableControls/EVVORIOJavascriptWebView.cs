/*
 * Web view preloaded with the headers from ConsolidatedViewHeaders, plus a bindable address string
 * and two callbacks: a per-instance one for script data and a shared one for error status codes.
 */
using System;
using NorveNex.Models.Headers;
using Xamarin.Forms;
namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOJavascriptWebView : EVVORIOCustomHeadersWebView
    {
        public EVVORIOJavascriptWebView() : base(new ConsolidatedViewHeaders().Headers)
        {
        }

        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(EVVORIOJavascriptWebView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        Action<string> action;
        /// <summary>
        /// Static, so it is shared by every instance: the latest SetErrorAction wins for all, and
        /// Cleanup on any instance clears it for all.
        /// </summary>
        static Action<string> errorAction;
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void SetErrorAction(Action<string> eAction)
        {
            errorAction = eAction;
        }

        public void Cleanup()
        {
            action = null;
            errorAction = null;
        }

        public void InvokeAction(string data)
        {
            // Calls with no registered callback or with null data are ignored.
            if (action == null || data == null)
            {
                return;
            }

            action.Invoke(data);
        }

        /// <summary>
        /// Static, so it can be called without a reference to any view instance.
        /// </summary>
        public static void InvokeErrorAction(string statusCode)
        {
            errorAction?.Invoke(statusCode);
        }
    }
}
