/*
 * Shows popups: image lists, the app tour, explore and onboarding screens, message and image
 * popups with optional action and close commands, and a custom PopupView. It also closes the
 * current popup.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Zalraria.Services.Popup
{
    public interface IPopupService
    {
        /// <summary>
        /// The image list arrives as a single string; the command parameters here default to null,
        /// meaning none is supplied.
        /// </summary>
        Task DisplayImageListFromMasterJson(string imageList, ICommand actionOnClose = null);
        Task DisplayTourApp(ICommand action = null, ICommand actionOnClose = null);
        Task DisplayExplore();
        Task DisplayOnboardingDuplo();
        Task DisplayMessagePopup(string title, string image, string content, string subtitle = null,
            string textAction = null, ICommand action = null, ICommand actionOnClose = null, bool isReward = false, bool hasButtonClose = true);

        /// <summary>
        /// A shorter overload; calls that pass only a title, or a title and an image, bind here,
        /// because the overload above requires content.
        /// </summary>
        Task DisplayMessagePopup(string title, string image = null, string message = null, string buttonText = null);

        Task DisplayImagePopup(string image, string textAction = null, ICommand action = null, ICommand actionOnClose = null, bool hasButtonClose = true);
        Task DisplayImageListPopup(List<string> images, ICommand action = null, ICommand actionOnClose = null, bool hasButtonClose = true);
        Task DisplayViewPopup(PopupView view);
        Task ClosePopup();
    }
}
