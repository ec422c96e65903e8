using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
    /// <summary>
    /// Compiled (x:Class) so that its own Source="../Colors.xaml" and its local markup extension
    /// resolve at build time; a dictionary without a class is parsed at run time, where neither does.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideResourceDictionary : ResourceDictionary
    {
        public RideResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
