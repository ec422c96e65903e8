/*
 * A WebView built from its compiled XAML in the constructor, with a bindable CustomHeaderValue
 * string-to-string dictionary that is null by default.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyraRioWebView : WebView
    {
        /// <summary>
        /// The value is a reference, so changing the entries of the assigned dictionary raises no
        /// property change; only assigning a different instance does.
        /// </summary>
        public static readonly BindableProperty CustomHeaderValueProperty =
            BindableProperty.Create(
                propertyName: "CustomHeaderValue",
                returnType: typeof(Dictionary<string, string>),
                declaringType: typeof(SyraRioWebView));

        public Dictionary<string, string> CustomHeaderValue
        {
            get { return (Dictionary<string, string>)GetValue(CustomHeaderValueProperty); }
            set { SetValue(CustomHeaderValueProperty, value); }
        }

        public SyraRioWebView()
        {
            InitializeComponent();
        }
    }
}
