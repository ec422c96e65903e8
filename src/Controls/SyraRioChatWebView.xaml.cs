using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyraRioChatWebView : WebView
    {
        /// <summary>
        /// Same contract as in SyraRioWebView: null until set, and a change only registers when
        /// a different dictionary instance is assigned.
        /// </summary>
        public static readonly BindableProperty CustomHeaderValueProperty =
            BindableProperty.Create(
                propertyName: "CustomHeaderValue",
                returnType: typeof(Dictionary<string, string>),
                declaringType: typeof(SyraRioChatWebView));

        public Dictionary<string, string> CustomHeaderValue
        {
            get { return (Dictionary<string, string>)GetValue(CustomHeaderValueProperty); }
            set { SetValue(CustomHeaderValueProperty, value); }
        }

        /// <summary>
        /// Hides the chat by clearing ShowSyraRioChatView on the resolved MainMapViewModel, then
        /// calls ChangeTitleFromChat. The view model is resolved again on every call.
        /// </summary>
        public void CloseAction()
        {
            var vm = Locator.Instance.Resolve<MainMapViewModel>();
            vm.ShowSyraRioChatView = false;
            vm.ChangeTitleFromChat();
        }
        public SyraRioChatWebView()
        {
            InitializeComponent();
        }

    }
}
