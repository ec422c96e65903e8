using Xamarin.Forms;
namespace Zalraria.Effects
{
    /// <summary>
    /// Resolves by the name "Zalraria.UnderlineEffect"; the platform effect must be exported under
    /// that group and name.
    /// </summary>
    public class UnderlineEffect:RoutingEffect
    {
        public UnderlineEffect():base("Zalraria.UnderlineEffect"){}
    }
}
