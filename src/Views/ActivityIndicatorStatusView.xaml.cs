/*
 * Shows an activity indicator with an optional status label beside it, and exposes its colours and
 * status text as bindable properties. The constructor loads the XAML layout and then sets default
 * colours. Changing either StatusText or StatusFormattedText runs StatusTextChanged, which shows
 * or hides the label and adjusts the layout from the current values of both properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Views
{
	public partial class ActivityIndicatorStatusView : ContentView
	{
		public ActivityIndicatorStatusView ()
		{
			InitializeComponent();

			// These defaults are set after InitializeComponent, so a binding or attribute applied
			// afterwards replaces them.
			BorderColor = Color.FromHex("#e8e9f4");
			BackgrColor = Color.FromHex("FFFFFF");
			IndicatorColor = Color.FromHex("#6FED71");
			TextColor = Color.FromHex("#6a707c");
		}

		/// <summary>
		/// The callback runs only when the stored value actually changes. The formatted-text
		/// property below shares the same handler, so a change to either text property re-evaluates
		/// both.
		/// </summary>
		public static readonly BindableProperty StatusTextProperty =
			BindableProperty.Create("StatusText", typeof(string), typeof(ActivityIndicatorStatusView), string.Empty, BindingMode.TwoWay, null,
				(view, oldValue, newValue) =>
				{
					((ActivityIndicatorStatusView)view).StatusTextChanged();
				});

		public static readonly BindableProperty StatusFormattedTextProperty =
			BindableProperty.Create("StatusFormattedText", typeof(FormattedString), typeof(ActivityIndicatorStatusView), null, BindingMode.TwoWay, null,
				(view, oldValue, newValue) =>
				{
					((ActivityIndicatorStatusView)view).StatusTextChanged();
				});

		public static readonly BindableProperty BorderColorProperty =
			BindableProperty.Create("BorderColor", typeof(Color), typeof(ActivityIndicatorStatusView), null, BindingMode.TwoWay);

		public static readonly BindableProperty BackgrColorProperty =
			BindableProperty.Create("BackgrColor", typeof(Color), typeof(ActivityIndicatorStatusView), null, BindingMode.TwoWay);

		public static readonly BindableProperty IndicatorColorProperty =
			BindableProperty.Create("IndicatorColor", typeof(Color), typeof(ActivityIndicatorStatusView), null, BindingMode.TwoWay);

		public static readonly BindableProperty TextColorProperty =
			BindableProperty.Create("TextColor", typeof(Color), typeof(ActivityIndicatorStatusView), null, BindingMode.TwoWay);

		public string StatusText
		{
			set { SetValue(StatusTextProperty, value); }
			get { return (string)GetValue(StatusTextProperty); }
		}

		public FormattedString StatusFormattedText
		{
			set { SetValue(StatusFormattedTextProperty, value); }
			get { return (FormattedString)GetValue(StatusFormattedTextProperty); }
		}

		public Color BorderColor
		{
			set { SetValue(BorderColorProperty, value); }
			get { return (Color)GetValue(BorderColorProperty); }
		}

		public Color BackgrColor
		{
			set { SetValue(BackgrColorProperty, value); }
			get { return (Color)GetValue(BackgrColorProperty); }
		}

		public Color IndicatorColor
		{
			set { SetValue(IndicatorColorProperty, value); }
			get { return (Color)GetValue(IndicatorColorProperty); }
		}

		public Color TextColor
		{
			set { SetValue(TextColorProperty, value); }
			get { return (Color)GetValue(TextColorProperty); }
		}

		void StatusTextChanged()
		{
			Console.WriteLine("Checando el status...");

			// Whitespace-only text counts as no status. For example, StatusText "  " with no
			// formatted text hides the label and centres the indicator on its own.
			if (string.IsNullOrWhiteSpace(StatusText) && StatusFormattedText == null)
			{
				StatusLabel.IsVisible = false;
				ActivityIndicator.HorizontalOptions = LayoutOptions.CenterAndExpand;
				Console.WriteLine("Ningun status establecido");
				return;
			}

			// The indicator keeps whatever HorizontalOptions it last had, including
			// CenterAndExpand from an earlier empty status.
			StatusLabel.IsVisible = true;
			StatusLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;

			// When StatusText is blank, the label's previous Text is left unchanged.
			if (!string.IsNullOrWhiteSpace(StatusText))
			{
				StatusLabel.Text = StatusText;
				Console.WriteLine($"StatusText establecido: {StatusText}");
			}

			// When both properties are set, FormattedText is assigned after Text.
			if (StatusFormattedText != null)
			{
				StatusLabel.FormattedText = StatusFormattedText;
				Console.WriteLine($"StatusFormattedText establecido: {StatusFormattedText.ToString()}");
			}
		}
	}
}
