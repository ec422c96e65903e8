/*
 * Async hook for when a view resumes; Task is fully qualified because no using directive imports
 * System.Threading.Tasks.
 */
using Xamarin.Forms;

namespace Zalraria.ViewModels.Base
{
    public interface IHandleViewResuming
    {
        System.Threading.Tasks.Task OnViewResumingAsync(VisualElement view);
    }
}
