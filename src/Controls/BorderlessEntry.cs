/*
 * A Xamarin.Forms Entry subclass that adds one bindable string property, TextWithoutMask, kept in
 * the bindable-property store and null until set.
 */
using Xamarin.Forms;

namespace Zalraria.Controls
{
    public class BorderlessEntry : Entry
    {


        public BorderlessEntry()
        {
        }

        public static readonly BindableProperty TextWithoutMaskProperty = BindableProperty.Create("TextWithoutMask", typeof(string), typeof(BorderlessEntry), default(string));
        public string TextWithoutMask
        {
            get { return (string)GetValue(TextWithoutMaskProperty); }
            set { SetValue(TextWithoutMaskProperty, value); }
        }
    }
}
