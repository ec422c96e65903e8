/*
 * Implemented by view models that need an async hook when their view appears.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Base
{
    public interface IHandleViewAppearing
    {
        Task OnViewAppearingAsync(VisualElement view);
    }
}
