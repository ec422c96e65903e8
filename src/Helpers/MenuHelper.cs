/*
 * Builds the legal, promotions and learning menu entries. Each is a MenuItem that opens
 * OptionsViewModel and carries an ordered list of MenuOption children. Each option names the view
 * model type to open. Web options also carry a WebViewParams with a title, an address and a flag
 * for whether actions are visible. Every call builds a new object graph, so changing a result does
 * not affect menus built later. The contents of the learning menu depend on
 * AppSettings.AccessToken at the time of the call.
 */
using System.Collections.Generic;
using Zalraria.Models;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Menu;
using Zalraria.ViewModels.Onboarding;
using Zalraria.ViewModels.Promotions;

namespace Zalraria.Helpers
{
    public static class MenuHelper
    {
        /// <summary>
        /// All three legal options open ExternalWebViewModel with ActionsVisible false, and they
        /// are listed in the order they are added.
        /// </summary>
        public static MenuItem GetLegalMenu()
        {
            var legalMenu = new MenuItem
            {
                Title = "Legal",
                Icon = "ic_legal",
                MenuItemType = MenuItemType.Home,
                ViewModelType = typeof(OptionsViewModel),
                IsEnabled = true
            };

            // Options is assigned here because the initializer above does not set it, and the Add
            // calls below need a list.
            legalMenu.Options = new List<MenuOption>();

            /* Términos y condiciones */
            legalMenu.Options.Add(new MenuOption
            {
                DisplayName = "Términos y Condiciones",
                TargetType = typeof(ExternalWebViewModel),
                Params = new WebViewParams
                {
                    Title = "Términos y condiciones",
                    Url = "https://app.example/contrato/",
                    ActionsVisible = false
                }
            });

            /* Reglas de uso */
            legalMenu.Options.Add(new MenuOption
            {
                DisplayName = "Reglas de uso",
                TargetType = typeof(ExternalWebViewModel),
                Params = new WebViewParams
                {
                    Title = "Reglas de uso",
                    Url = "https://app.example/reglas-de-uso/",
                    ActionsVisible = false
                }
            });

            /* Aviso de privacidad */
            legalMenu.Options.Add(new MenuOption
            {
                DisplayName = "Aviso de privacidad",
                TargetType = typeof(ExternalWebViewModel),
                Params = new WebViewParams
                {
                    Title = "Aviso de privacidad",
                    Url = "https://app.example/aviso-de-privacidad/",
                    ActionsVisible = false
                }
            });

            return legalMenu;
        }

        /// <summary>
        /// The promotion options carry no Params, only the type of the target view model.
        /// </summary>
        public static MenuItem GetPromotionsMenu()
        {
            var promotionsMenu = new MenuItem
            {
                Title = "Viajes Gratis",
                Icon = "ic_promotions.png",
                MenuItemType = MenuItemType.Home,
                ViewModelType = typeof(OptionsViewModel),
                IsEnabled = true
            };

            promotionsMenu.Options = new List<MenuOption>();

            /* Mi Ecocash */

            promotionsMenu.Options.Add(new MenuOption
            {
                DisplayName = "Mi Ecocash",
                TargetType = typeof(EcocashViewModel)
            });

            /* Gana Ecocash */
            promotionsMenu.Options.Add(new MenuOption
            {
                DisplayName = "Gana Ecocash",
                TargetType = typeof(WinEcocashViewModel)
            });

            /* Promociones */
            promotionsMenu.Options.Add(new MenuOption
            {
                DisplayName = "Promociones",
                TargetType = typeof(PromocodeViewModel)
            });

            return promotionsMenu;
        }

        public static MenuItem GetLearningMenu()
        {
            var learningMenu = new MenuItem
            {
                Title = "Cómo usar",
                Icon = "ic_guide.png",
                MenuItemType = MenuItemType.Home,
                ViewModelType = typeof(OptionsViewModel),
                IsEnabled = true,
                Options = new List<MenuOption>()
            };

            // currentOptionsList is an alias for learningMenu.Options, so adding through it fills
            // the menu. The FAQ option passes an empty title and, unlike the legal pages, sets
            // ActionsVisible to true.
            var currentOptionsList = learningMenu.Options;

            /* FAQ */
            currentOptionsList.Add(new MenuOption
            {
                DisplayName = "FAQ",
                TargetType = typeof(ExternalWebViewModel),
                Params = new WebViewParams
                {
                    Title = "",
                    Url = "https://help.app.example/",
                    ActionsVisible = true
                }
            });
            // With a null or empty token the menu holds only the FAQ option. Otherwise it holds
            // three options, in the order they are added.
            if (!string.IsNullOrEmpty(AppSettings.AccessToken))
            {
                /* Cómo usar */
                currentOptionsList.Add(new MenuOption
                {
                    DisplayName = "Cómo usar",
                    TargetType = typeof(WalkthroughViewModel)
                });

                //List of training events
                currentOptionsList.Add(new MenuOption
                {
                    DisplayName = "Agendar clase de manejo",
                    TargetType = typeof(TrainingEventsViewModel)
                });
            }            
            return learningMenu;
        }
    }
}
