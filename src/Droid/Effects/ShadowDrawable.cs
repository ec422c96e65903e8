/*
 * Strokes the outline of its shape without anti-aliasing, resizing the shape to the canvas clip
 * bounds on each draw. The outline is pulled in by half the stroke width, which keeps a stroke
 * centred on the path just inside the bounds. Only the stroke paint is drawn; the paint handed in
 * by the base class is ignored.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;

namespace Zalraria.Droid.Effects
{
    public class ShadowDrawable : ShapeDrawable
    {
        Paint _fillpaint, _strokepaint;
        int _strokeWidth;

        public ShadowDrawable(Android.Graphics.Drawables.Shapes.Shape shape, Android.Graphics.Color strokeColor, int strokeWidth)
            : base(shape)
        {
            _strokeWidth = strokeWidth;

            _strokepaint = new Android.Graphics.Paint();
            _strokepaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            _strokepaint.StrokeWidth = strokeWidth;
            _strokepaint.Color = strokeColor;
        }

        protected override void OnDraw(Android.Graphics.Drawables.Shapes.Shape shape, Android.Graphics.Canvas canvas, Android.Graphics.Paint paint)
        {
            shape.Resize(canvas.ClipBounds.Right, canvas.ClipBounds.Bottom);

            // Integer division, so a 5-pixel stroke gives an offset of 2 and a 4-pixel stroke
            // gives 2.
            var offset = _strokeWidth / 2;

            var clipBounds = canvas.ClipBounds;
            var matrix = new Android.Graphics.Matrix();
            matrix.SetRectToRect(new RectF(0, 0, clipBounds.Right, clipBounds.Bottom),
                                 new RectF(offset, offset, clipBounds.Right - offset,
                                            clipBounds.Bottom - offset),
                      Android.Graphics.Matrix.ScaleToFit.Fill);
            canvas.Concat(matrix);
            shape.Draw(canvas, _strokepaint);
        }
    }
}
