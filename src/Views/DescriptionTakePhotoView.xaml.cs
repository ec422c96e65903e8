#pragma warning disable 1591

namespace Zalraria.Views
{
	public partial class DescriptionTakePhotoView : global::Xamarin.Forms.ContentPage
	{
		public DescriptionTakePhotoView()
		{
			InitializeComponent();
		}
	}
}
