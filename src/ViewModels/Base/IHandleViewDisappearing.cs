/*
 * Implemented by view models that need an async hook when their view disappears.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Base
{
    public interface IHandleViewDisappearing
    {
        Task OnViewDisappearingAsync(VisualElement view);
    }
}
