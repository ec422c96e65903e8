/*
 * XAML markup extension that returns the platform font size for NamedSize, resolved for
 * TargetType, which defaults to Label. NamedSize is the extension's content property.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Zalraria.Extensions
{
    [ContentProperty("NamedSize")]
    public class NamedSizeExtension : IMarkupExtension
    {
        public NamedSize NamedSize { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Device.GetNamedSize(NamedSize, TargetType);
        }

        public Type TargetType { get; set; } = typeof(Label);
    }
}
