using Xamarin.Forms;
namespace Zalraria.Effects
{
    /// <summary>
    /// Resolves to "Zalraria.CustomBorderEffect"; the platform side reads the three properties.
    /// </summary>
    public class CustomBorderEffect:RoutingEffect
    {
        public int BorderWidth { get; set; }
        public float BorderRadius { get; set; }
        public Color BorderColor { get; set; }
        public CustomBorderEffect():base("Zalraria.CustomBorderEffect"){}
    }
}
