/*
 * Declares view-model-first navigation: pages, modals and popups are addressed by view-model type,
 * either as a generic argument or as a Type, with an optional parameter object. Back navigation,
 * back-stack trimming and separate pop calls for popups and modals complete the contract.
 */
using Zalraria.Services.Popup;
using Zalraria.ViewModels;
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.Navigation
{
    public interface INavigationService
    {
        Task InitializeAsync();
        Task NavigateToAsync<TViewModel>() where TViewModel : BaseViewModel;
        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel;
        /// <summary>
        /// Unlike the generic overloads, the Type overloads carry no BaseViewModel constraint, so a
        /// wrong type is not caught at compile time.
        /// </summary>
        Task NavigateToAsync(Type viewModelType);
        Task NavigateToAsync(Type viewModelType, object parameter);
        Task NavigateBackAsync();
        Task RemoveLastFromBackStackAsync();

        /// <summary>
        /// Popups take an IPopupStruct for the close button and actions, plus an animate flag.
        /// </summary>
        Task NavigateToPopupAsync<TViewModel>(IPopupStruct popupStruct, bool animate) where TViewModel : BaseViewModel;
        Task NavigateToModalAsync<TViewModel>() where TViewModel : BaseViewModel;
        Task NavigateToModalAsync<TViewModel>(object parameter) where TViewModel : BaseViewModel;
        Task NavigateToModalAsync(Type viewModelType);
        Task NavigateToModalAsync(Type viewModelType, object parameter);
        Task PopPopupAsync();
        Task PopModalAsync();
    }
}
