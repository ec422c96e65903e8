/*
 * Builds and shows the app's popups. Entry points such as DisplayTourApp fetch a JSON definition
 * by key from MasterPopupController, deserialize it into a PropertiesList and pass it to
 * DisplayPopup. DisplayPopup picks a message, single-image or image-list layout from popupType and
 * turns each element's ActionDefinition into a command. Every display path ends in
 * NavigateToPopup, which gives an IPopupStruct model to PopupPageViewModel through the navigation
 * service on the main thread. The model classes below carry the popup content plus its action and
 * close commands, and raise change notifications when either command is replaced.
 */
using Zalraria.Services.Models;
using Zalraria.Services.Navigation;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Zalraria.ViewModels.Onboarding.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Akavache;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Zalraria.Services.Request;
using Zalraria.Services.Popup;
using Zalraria.Services.Logger;
using Zalraria.Models;
using Zalraria.Helpers;
using Zalraria.Services.Notification;

namespace Zalraria.Services.Popup
{
    public class PopupService : IPopupService
    {
        private INavigationService _navigationService;
        private readonly ILoggerService _loggerService = Locator.Instance.Resolve<ILoggerService>();
        private readonly IRequestService _requestService = Locator.Instance.Resolve<IRequestService>();
        /// <summary>
        /// Like the logger and request service, this is resolved when the instance is created, so
        /// the Locator must be configured before any PopupService is built.
        /// </summary>
        private MasterPopupController masterPopupController = Locator.Instance.Resolve<MasterPopupController>();
        /// <summary>
        /// Each PopupService creates its own tracker, but tracked events still collect in the same
        /// list because that list lives in the local blob cache.
        /// </summary>
        private readonly EventPushNotificationService _eventPushNotificationService = new EventPushNotificationService(Locator.Instance.Resolve<Request.IRequestService>());

        public PopupService(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The master JSON key picks which popup definition is shown. DisplayDuploSingle,
        /// DisplayOnboardingDuplo and DisplayExplore follow the same pattern with their own keys.
        /// </summary>
        public async Task DisplayTourApp(ICommand action = null, ICommand actionOnClose = null)
        {
            await DisplayImageListFromMasterJson("tour", actionOnClose);
        }

        public async Task DisplayDuploSingle(ICommand action = null, ICommand actionOnClose = null)
        {
            await DisplayImageListFromMasterJson("duplo_launch", actionOnClose);
        }

        public async Task DisplayOnboardingDuplo()
        {
            await DisplayImageListFromMasterJson("tourduplo", null);
        }

        public async Task DisplayExplore()
        {
            await DisplayImageListFromMasterJson("explora");
        }

        public async Task DisplayImageListFromMasterJson(string imageList, ICommand actionOnClose = null)
        {
            // An empty or whitespace result means nothing is set up for that key, and the method
            // returns without showing anything.
            var onboardingList = await masterPopupController.GetData(imageList);
            if (!string.IsNullOrWhiteSpace(onboardingList))
            {
                await InvokePopupFromJson(onboardingList, actionOnClose);
            }
        }


        /// <summary>
        /// Uses Newtonsoft's default settings, so unknown JSON members are ignored and missing ones
        /// keep their default values.
        /// </summary>
        private async Task InvokePopupFromJson(string json, ICommand actionOnClose = null)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                var parsedJson = JsonConvert.DeserializeObject<PropertiesList>(json);
                await DisplayPopup(parsedJson, actionOnClose);
            }
        }

        public async Task DisplayPopup(PropertiesList properties, ICommand onClose = null)
        {
            // An empty element list is rejected with an exception, because every layout below
            // reads at least the first element.
            if (properties.PropertiesElements.Count <= 0)
            {
                throw new Exception("Propiedades incompletas para el popup");
            }

            // The Message and Image layouts use only this first element and ignore the rest, while
            // ImageList maps all of them.
            var first = properties.PropertiesElements[0];

            // A popupType that matches no case leaves the method without showing a popup.
            switch (properties.popupType)
            {
                case PopupType.Message:
                    await DisplayMessagePopup(
                        first.Title,
                        first.Image,
                        first.Content,
                        first.Subtitle,
                        first.ActionDefinition?.ActionText,
                        GetCommand(first.ActionDefinition, properties.CustomerJourneyMapId),
                        onClose, first.IsReward);
                    break;
                case PopupType.Image:
                    await DisplayImagePopup(first.Image, first.ActionDefinition?.ActionText,
                        GetCommand(first.ActionDefinition, properties.CustomerJourneyMapId), onClose);
                    break;
                case PopupType.ImageList:
                    // Each element becomes one page with its own command. Its button shows only
                    // when ActionText has non-blank text, so an element whose ActionText is a
                    // single space shows no button.
                    List<PopupImage> images = properties.PropertiesElements.ConvertAll(element => new PopupImage()
                    {
                        ImageSource = element.Image,
                        ActionText = element.ActionDefinition?.ActionText,
                        Action = GetCommand(element.ActionDefinition, properties.CustomerJourneyMapId),
                        IsVisibleAction = !string.IsNullOrWhiteSpace(element.ActionDefinition?.ActionText)
                    });
                    // No list-level action is passed, because the actions sit on the individual
                    // images.
                    await DisplayImageListPopup(images, null, onClose);
                    break;
            }
        }

        /// <summary>
        /// Returns null in four cases: there is no definition, ActionType is NoAction or unmatched,
        /// or a ViewModel action carries a Reward while the rewards feature is off. The popup then
        /// gets no button command.
        /// </summary>
        private Xamarin.Forms.Command GetCommand(ActionDefinition definition, string customerJourneyMapId = "")
        {
            if (definition == null)
            {
                return null;
            }

            Xamarin.Forms.Command actionButton = null;

            // Every action type except NoAction needs ActionData, so a blank value throws before
            // any command is built. The exception propagates out of DisplayPopup.
            if (definition.ActionType != ActionType.NoAction && string.IsNullOrWhiteSpace(definition.ActionData))
            {
                throw new Exception("ActionData vacia");
            }

            switch (definition.ActionType)
            {
                case ActionType.Url:
                    actionButton = new Xamarin.Forms.Command(async () =>
                    {
                        // Here the clicked event depends only on the journey id being present;
                        // ShouldTrackPushNotificationsFeature is not consulted.
                        if (!string.IsNullOrEmpty(customerJourneyMapId))
                        {
                            await _eventPushNotificationService.TrackEvent(customerJourneyMapId, "clicked");
                        }
                        var parameters = new WebViewParams
                        {
                            Title = "",
                            Url = definition.ActionData,
                            ActionsVisible = true
                        };
                        await _navigationService.NavigateToAsync<ExternalWebViewModel>(parameters);
                    });
                    break;
                case ActionType.ViewModel:
                    // The command is built when rewards are on or the action has no reward. With
                    // rewards off and a Reward present, actionButton stays null.
                    if (AppSettings.ActivateRewardsFeature || definition.Reward == null)
                    {
                        actionButton = new Xamarin.Forms.Command(async () =>
                        {
                            if (!string.IsNullOrEmpty(customerJourneyMapId) && AppSettings.ShouldTrackPushNotificationsFeature)
                            {
                                await _eventPushNotificationService.TrackEvent(customerJourneyMapId, "clicked");
                            }
                            // A reward passes its Category as the second argument; otherwise the
                            // action text goes in through the ActionText named parameter.
                            if (definition.Reward != null)
                            {
                                await PopupHelper.OpenViewModelFromNotificationAsync(definition.ActionData, definition.Reward.Category);
                            }
                            else
                            {
                                await PopupHelper.OpenViewModelFromNotificationAsync(definition.ActionData, ActionText: definition.ActionText);
                            }
                        });
                    }
                    break;
                case ActionType.UrlSyraRio:
                    actionButton = new Xamarin.Forms.Command(async () =>
                    {
                        // Tracking failures are reported and swallowed here, so navigation still
                        // happens.
                        try
                        {
                            if (!string.IsNullOrEmpty(customerJourneyMapId) && AppSettings.ShouldTrackPushNotificationsFeature)
                            {
                                await _eventPushNotificationService.TrackEvent(customerJourneyMapId, "clicked");
                            }
                        }
                        catch (Exception ex)
                        {
                            await _loggerService.SendReport(ex, new string[] { "TrackNotificationsEvents" });
                        }

                        // ActionData is added to the base address as given, with no separator, so
                        // a value like "/pagos" yields the base address followed by /pagos.
                        var parameters = new WebViewParams
                        {
                            Title = definition.ActionText,
                            Url = "https://mi.portal.example" + definition.ActionData,
                            ActionsVisible = true
                        };
                        // This page opens modally, whereas the Url case pushes
                        // ExternalWebViewModel onto the normal stack.
                        await _navigationService.NavigateToModalAsync<SyraRioViewModel>(parameters);
                    });
                    break;
            }
            return actionButton;
        }

        public async Task DisplayMessagePopup(string title,
                                              string image,
                                              string content,
                                              string subtitle = null,
                                              string textAction = null,
                                              ICommand action = null,
                                              ICommand actionOnClose = null,
                                              bool isReward = false,
                                              bool hasButtonClose = true)
        {
            // The visibility flags come from the text fields, so a blank image or subtitle hides
            // that area. A blank textAction is replaced with the default button label.
            var popupMessage = new PopupMessage()
            {
                Title = title,
                Image = image,
                IsImageVisible = !string.IsNullOrWhiteSpace(image),
                Content = content,
                IsVisibleSubtitle = !string.IsNullOrWhiteSpace(subtitle),
                Subtitle = subtitle,
                IsReward = isReward,
                ActionText = string.IsNullOrWhiteSpace(textAction) ? "Haz clic aquí" : textAction,
                Action = action,
                ActionOnClose = actionOnClose,
                HasButtonClose = hasButtonClose
            };

            await DisplayMessagePopup(popupMessage);
        }

        /// <summary>
        /// This convenience overload maps message to content and buttonText to textAction, and
        /// attaches no command to the button.
        /// </summary>
        public Task DisplayMessagePopup(string title, string image = null, string message = null, string buttonText = null)
        {
            return DisplayMessagePopup(title, image, message, textAction: buttonText);
        }

        public async Task DisplayMessagePopup(PopupMessage popupMessage)
        {
            await NavigateToPopup(popupMessage);
        }

        public async Task DisplayImagePopup(string image,
                                             string textAction = null,
                                             ICommand action = null,
                                             ICommand actionOnClose = null,
                                             bool hasButtonClose = true)
        {
            var popupImage = new PopupImage()
            {
                ImageSource = image,
                IsVisibleAction = !string.IsNullOrWhiteSpace(textAction),
                ActionText = string.IsNullOrWhiteSpace(textAction) ? "Haz clic aquí" : textAction,
                Action = action,
                ActionOnClose = actionOnClose,
                HasButtonClose = hasButtonClose
            };

            await NavigateToPopup(popupImage);
        }

        public async Task DisplayImageListPopup(List<string> images,
                                                ICommand action = null,
                                                ICommand actionOnClose = null,
                                                bool hasButtonClose = true)
        {
            // Plain image sources become pages with no buttons; the shared action and close
            // command go on the list.
            List<PopupImage> popupImages = images.ConvertAll(input => new PopupImage()
            {
                ImageSource = input,
                IsVisibleAction = false,
            });

            await DisplayImageListPopup(popupImages, action, actionOnClose, hasButtonClose);
        }

        public async Task DisplayImageListPopup(List<PopupImage> images,
                                                ICommand action = null,
                                                ICommand actionOnClose = null,
                                                bool hasButtonClose = true)
        {
            // Images are copied into a new ObservableCollection, so later changes to the caller's
            // list do not reach the popup.
            var popupImageList = new PopupImageList()
            {
                Images = new ObservableCollection<PopupImage>(images),
                Action = action,
                ActionOnClose = actionOnClose,
                HasButtonClose = hasButtonClose
            };

            await NavigateToPopup(popupImageList);
        }

        public async Task DisplayViewPopup(PopupView view)
        {
            await NavigateToPopup(view);
        }

        private async Task NavigateToPopup(IPopupStruct popupStruct)
        {
            // Navigation must run on the UI thread. Off that thread the work is queued and this
            // method returns before the popup appears, so awaiting it neither waits for display
            // nor surfaces navigation errors.
            if (MainThread.IsMainThread)
            {
                await _navigationService.NavigateToPopupAsync<PopupPageViewModel>(popupStruct, true);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.NavigateToPopupAsync<PopupPageViewModel>(popupStruct, true);
                });
            }
        }

        public async Task ClosePopup()
        {
            // Hands the close request to the navigation service.
            await _navigationService.PopPopupAsync();
        }
    }

    /// <summary>
    /// Base for the popup models. HasButtonClose defaults to true. Only Action and ActionOnClose
    /// raise PropertyChanged when set; the other properties do not notify.
    /// </summary>
    public class PopupStructBase : IPopupStruct, System.ComponentModel.INotifyPropertyChanged
    {
        private ICommand _action;
        private ICommand _actionOnClose;

        public PopupStructBase()
        {
            HasButtonClose = true;
        }

        public bool HasButtonClose { get; set; }
        public string ActionText { get; set; }
        public ICommand Action
        {
            get => _action;
            set
            {
                _action = value;
                NotifyPropertyChanged();
            }
        }
        public ICommand ActionOnClose
        {
            get => _actionOnClose;
            set
            {
                _actionOnClose = value;
                NotifyPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above raise events
        /// for Action and ActionOnClose without passing it.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }


    /// <summary>
    /// IsImageVisible and IsVisibleSubtitle are plain flags that DisplayMessagePopup sets; they are
    /// not computed from Image and Subtitle.
    /// </summary>
    public class PopupMessage : PopupStructBase
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public bool IsImageVisible { get; set; }
        public bool IsVisibleSubtitle { get; set; }
        public string Subtitle { get; set; }
        public string Content { get; set; }
        public bool IsReward { get; set; }
    }

    /// <summary>
    /// Wraps any Xamarin.Forms View, which DisplayViewPopup shows as is.
    /// </summary>
    public class PopupView : PopupStructBase
    {
        public View View { get; set; }
    }

    /// <summary>
    /// CacheTimeSpan defaults to 30 days for each image unless set, and PopupService never changes
    /// it.
    /// </summary>
    public class PopupImage : PopupStructBase
    {
        public string ImageSource { get; set; }
        public TimeSpan CacheTimeSpan { get; set; } = TimeSpan.FromDays(30);
        public bool IsVisibleAction { get; set; }
    }

    public class PopupImageList : PopupStructBase
    {
        public ObservableCollection<PopupImage> Images { get; set; }
    }

    public class PopupViewList : PopupStructBase
    {
        public ObservableCollection<IPopupStruct> Views { get; set; }
    }
}
