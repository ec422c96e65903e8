/*
 * Gives the native view an Android elevation shadow from the shared ViewShadowEffect: Radius
 * becomes Elevation and the mean of DistanceX and DistanceY becomes TranslationZ. Failures are
 * only written to the console. OnDetached does nothing, so both values stay on the view after the
 * effect is removed.
 */
using System;
using System.Linq;
using Android.Graphics.Drawables.Shapes;
using Zalraria.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Zalraria.Droid.Effects
{
    public class ViewShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // Elements without a native control, such as layouts, get the shadow on their
                // container view instead.
                var targetView = Control ?? Container;

                var xViewShadow = (Zalraria.Effects.ViewShadowEffect)Element.Effects.FirstOrDefault(e => e is Zalraria.Effects.ViewShadowEffect);
                if (xViewShadow != null)
                {
                    var radius = xViewShadow.Radius;

                    targetView.Elevation = radius;
                    // For example, DistanceX 4 and DistanceY 6 give a TranslationZ of 5.
                    targetView.TranslationZ = (xViewShadow.DistanceX + xViewShadow.DistanceY) / 2;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached() { }
    }
}
