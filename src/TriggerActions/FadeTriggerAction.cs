/*
 * Fades a visual element over 250 ms when a trigger fires. "Show" makes it visible before fading
 * to opacity 1, "Hide" hides it only after fading to 0, and any other Direction does nothing.
 */
using System;
using Xamarin.Forms;
namespace Zalraria.TriggerActions
{
    public class FadeTriggerAction:TriggerAction<VisualElement>
    {
        public FadeTriggerAction()
        {
        }

        public string Direction { get; set; }

        protected override async void Invoke(VisualElement visual)
        {
            switch(Direction)
            {
                case "Show":
                    visual.IsVisible = true;
                    await visual.FadeTo(1,250,Easing.SinOut);
                    break;
                case "Hide":
                    await visual.FadeTo(0,250,Easing.SinOut);
                    visual.IsVisible = false;
                    break;
                default:
                    break;
            }
        }
    }
}
