/*
 * Draws a rounded, stroked border as the background of the native control behind a Xamarin.Forms
 * element that carries the shared CustomBorderEffect. OnAttached takes the radius, color and width
 * from that effect and builds a RoundRectShape with the same radius on every corner. It wraps the
 * shape in CustomBorderDrawable, which strokes the outline inset by the border width so the line
 * stays inside the view. OnDetached removes the border by clearing the background.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using Zalraria.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Graphics.Paint;
using static Android.Widget.ImageButton;
namespace Zalraria.Droid.Effects
{
    public class CustomBorderEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                // The first effect of the shared type on the element supplies the settings; if the
                // element has none, the control is left unchanged.
                var customBorderEffect = (Zalraria.Effects.CustomBorderEffect)Element.Effects.FirstOrDefault(e => e is Zalraria.Effects.CustomBorderEffect);

                if (customBorderEffect != null)
                {

                    var borderRadius = customBorderEffect.BorderRadius;


                    // Eight values give one x/y radius pair per corner, all equal here; the null
                    // inner rectangle makes a solid outline shape rather than a ring.
                    var shape = new RoundRectShape(new float[] { borderRadius, borderRadius, borderRadius, borderRadius, borderRadius, borderRadius, borderRadius, borderRadius }, null, null);
                    ShapeDrawable drawable = new CustomBorderDrawable(shape, customBorderEffect.BorderColor.ToAndroid(), customBorderEffect.BorderWidth);

                    Control.SetBackground(drawable);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console; SetBackground is the last step, so
                // the control keeps whatever background it had.
                Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
            // Leaves the control with no background at all rather than restoring the one it had
            // before the effect attached.
            Control.SetBackground(null);
        }
    }



    /// <summary>
    /// Draws only the outline of its shape with an anti-aliased stroke paint; there is no fill.
    /// </summary>
    public class CustomBorderDrawable : ShapeDrawable
    {
        Paint _strokepaint;
        int _strokeWidth;

        public CustomBorderDrawable(Android.Graphics.Drawables.Shapes.Shape shape, Android.Graphics.Color strokeColor, int strokeWidth)
             : base(shape)
        {
            _strokeWidth = strokeWidth;

            _strokepaint = new Android.Graphics.Paint(PaintFlags.AntiAlias);
            _strokepaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            _strokepaint.StrokeWidth = strokeWidth;
            _strokepaint.Color = strokeColor;
        }

        protected override void OnDraw(Android.Graphics.Drawables.Shapes.Shape shape, Android.Graphics.Canvas canvas, Android.Graphics.Paint paint)
        {
            // The shape is sized to the canvas clip bounds on each draw, so it follows the view's
            // current size.
            shape.Resize(canvas.ClipBounds.Right, canvas.ClipBounds.Bottom);

            var offset = _strokeWidth;

            var clipBounds = canvas.ClipBounds;
            var matrix = new Android.Graphics.Matrix();
            // Maps the full bounds onto a rectangle inset by the stroke width on every side so the
            // stroke, centred on the outline, stays inside the view; for bounds 100x50 and width 4
            // the target is (4, 4, 96, 46).
            matrix.SetRectToRect(new RectF(0, 0, clipBounds.Right, clipBounds.Bottom),
                                 new RectF(offset, offset, clipBounds.Right - offset,
                                            clipBounds.Bottom - offset),
                      Android.Graphics.Matrix.ScaleToFit.Fill);
            canvas.Concat(matrix);
            // The paint passed in by the base class is ignored; only the stroke paint is used.
            shape.Draw(canvas, _strokepaint);
        }
    }


}
