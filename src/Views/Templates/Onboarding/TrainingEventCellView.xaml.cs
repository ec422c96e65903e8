/*
 * A Xamarin.Forms view for a training event cell that exposes a bindable command, so the page or
 * list hosting it can supply the action the cell runs for favoriting.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.Views.Templates.Onboarding
{
	public partial class TrainingEventCellView : ContentView
	{
		public TrainingEventCellView()
		{
			InitializeComponent();
		}

		public ICommand FavoriteCommand
		{
			get => GetValue(FavoriteCommandProperty) as Command;
			set => SetValue(FavoriteCommandProperty, value);
		}

		/// <summary>
		/// It defaults to null and binds one way, so the cell takes the command from its binding
		/// source and never writes it back.
		/// </summary>
		public static readonly BindableProperty FavoriteCommandProperty = BindableProperty.Create(
			propertyName: "FavoriteCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(TrainingEventCellView),
			defaultValue: default(ICommand),
			defaultBindingMode: BindingMode.OneWay);
	}
}
