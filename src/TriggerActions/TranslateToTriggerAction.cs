/*
 * Slides a visual element when a trigger fires. With IsVisible true it shows the element and
 * translates it to OriginPositionX/Y; otherwise it derives a target from Direction, animates there
 * linearly over Duration ms (250 by default), then hides it.
 */
using System;
using Xamarin.Forms;
namespace Zalraria.TriggerActions
{
    public class TranslateToTriggerAction:TriggerAction<VisualElement>
    {
        public TranslateToTriggerAction() { }
        public uint Duration { get; set; } = 250;
        public DirectionTranslate Direction { get; set; }
        public double OriginPositionX { get; set; }
        public double OriginPositionY { get; set; }
        public bool IsVisible { get; set; }

        protected override async void Invoke(VisualElement sender)
        {
            double x = OriginPositionX;
            double y = OriginPositionY;
            // Example: hiding Down with X = 10 and Height = 80 calls TranslateTo(10, 80).
            // Direction values not handled below keep the origin values.
            if (IsVisible == false)
            {
                switch (Direction)
                {
                    case DirectionTranslate.Down:
                        x = sender.X;
                        y = sender.Height;
                        break;
                    case DirectionTranslate.Up:
                        x = sender.X;
                        y = sender.Y - sender.Height;
                        break;
                    case DirectionTranslate.Left:
                        x = sender.X - sender.Width;
                        y = sender.Y;
                        break;
                    case DirectionTranslate.Right:
                        x = sender.Width;
                        y = sender.Y;
                        break;
                }

            }

            // Showing sets IsVisible before the animation and hiding sets it after, so the
            // movement is visible in both cases.
            if (IsVisible) { sender.IsVisible = IsVisible; }
            await sender.TranslateTo(x, y, Duration, Easing.Linear);
            if (!IsVisible) { sender.IsVisible = IsVisible; }
        }
    }
}
