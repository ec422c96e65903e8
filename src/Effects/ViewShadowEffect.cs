using Xamarin.Forms;
namespace Zalraria.Effects
{
    /// <summary>
    /// The platform effect registered as "Zalraria.ViewShadowEffect" reads these values.
    /// </summary>
    public class ViewShadowEffect:RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public ViewShadowEffect():base("Zalraria.ViewShadowEffect"){}
    }
}
