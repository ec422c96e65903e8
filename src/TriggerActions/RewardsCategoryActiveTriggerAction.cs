/*
 * When a trigger fires, adds a CustomBorderEffect with width 2, radius 45 and the configured
 * Color. When Activate is false it clears every effect on the view, not only this border.
 */
using Zalraria.Effects;
using Xamarin.Forms;
namespace Zalraria.TriggerActions
{
    public class RewardsCategoryActiveTriggerAction:TriggerAction<VisualElement>
    {
        public RewardsCategoryActiveTriggerAction(){}

        public bool Activate { get; set; }

        public Color Color { get; set; }

        protected override void Invoke(VisualElement view)
        {
            if(Activate)
            {
                // Each activation adds another border effect without removing earlier ones.
                view.Effects.Add(new CustomBorderEffect()
                {
                    BorderColor=Color,
                    BorderWidth=2,
                    BorderRadius=45f
                });
            }
            else
            {
                view.Effects.Clear();
            }
        }
    }
}
