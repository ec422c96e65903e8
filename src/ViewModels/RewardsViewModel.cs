/*
 * Shows the rewards of one category. InitializeAsync refreshes unlocked rewards through the
 * rewards service, logging and reporting a failure without stopping. It then activates the
 * category passed as navigation data, and ActiveCategoryCommand switches category later.
 * Activation fetches that category's rewards and fills the header text, image, value and unit by a
 * lower-cased match; anything unmatched is shown as trips. ShowRewardCommand opens a popup whose
 * message and button depend on whether the reward is unlocked.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services;
using Zalraria.Services.Popup;
using Zalraria.ViewModels.Base;
using Zalraria.Models;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Zalraria.Models.Signup;

namespace Zalraria.ViewModels
{
    public class RewardsViewModel : BaseViewModel
    {
        #region Attributes
        private IPopupService _popupService;
        private IRewardsService _rewardsService;
        private string _category;
        private string _descriptionCategory;
        private string _imageCategory;
        private string _valueCategory;
        private string _unitCategory;
        private ObservableCollection<Reward> _rewards;
        #endregion

        #region Constructor
        public RewardsViewModel(IPopupService popupService, IRewardsService rewardsService)
        {
            _popupService = popupService;
            _rewardsService = rewardsService;
        }
        #endregion

        #region Overrided Methods
        /// <summary>
        /// A non-string or blank navigationData becomes an empty category, which later falls into
        /// the trips case. Both callers of ExecuteActiveCategory pass a non-null string, so the
        /// ToLower call in GetDataCategory does not throw for them.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            var category = navigationData as string;
            if (string.IsNullOrWhiteSpace(category))
                category = string.Empty;

            try
            {
                await _rewardsService.UpdateUnlockedRewards();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The report is sent on a background task without awaiting, so the screen still
                // loads with the rewards already known.
                Task.Run(async () =>
                {
                    await LoggerService.SendReport(ex, "UpdateUnlockedRewards", "No se pudo actualizar los rewards desbloqueados").ConfigureAwait(false);
                });
            }

            ExecuteActiveCategory(category);
        }


        #endregion

        #region Methods
        void ExecuteActiveCategory(string category)
        {
            Category = category;
            GetDataCategory();
        }

        /// <summary>
        /// The rewards are fetched with Category as it was passed in, before the default case
        /// renames it. Example: "" fetches rewards for "" and then shows the header as "viajes".
        /// "Dinero" lower-cases to "dinero" and shows savings in pesos.
        /// </summary>
        void GetDataCategory()
        {
            //Obtener la lista de recompensas por categoria
            var rewards = _rewardsService.GetRewardsByCategory(Category);

            Title = "Recompensas";

            switch (Category.ToLower())
            {
                case "co2":
                    DescriptionCategory = "Has ahorrado";
                    ImageCategory = "rewards_co2";
                    // A missing RewardsCategoryValue shows an empty value instead of throwing.
                    ValueCategory = UserEssentialInfo.RewardsCategoryValue?.Co2ToString ?? string.Empty;
                    UnitCategory = "Kg";
                    break;
                case "dinero":
                    DescriptionCategory = "Has ahorrado";
                    ImageCategory = "rewards_ahorro";
                    ValueCategory = UserEssentialInfo.RewardsCategoryValue?.MoneyToString ?? string.Empty;
                    UnitCategory = "pesos";
                    break;
                case "tiempo":
                    DescriptionCategory = "Has ahorrado";
                    ImageCategory = "rewards_tiempo";
                    ValueCategory = UserEssentialInfo.RewardsCategoryValue?.TimeToString ?? string.Empty;
                    UnitCategory = "Tiempo ahorrado";
                    break;
                default:
                    Category = "viajes";
                    DescriptionCategory = "En viajes has recorrido";
                    ImageCategory = "rewards_viajes";
                    ValueCategory = UserEssentialInfo.RewardsCategoryValue?.RidesToString ?? string.Empty;
                    UnitCategory = "Viajes";
                    break;
            }

            // Replaces the whole collection, so the binding sees a property change rather than
            // per-item updates.
            Rewards = new ObservableCollection<Reward>(rewards);
        }


        #endregion


        #region Properties
        public string Category
        {
            get { return _category; }
            set { SetProperty(ref _category, value); }
        }
        public string DescriptionCategory
        {
            get { return _descriptionCategory; }
            set { SetProperty(ref _descriptionCategory, value); }
        }
        public string ImageCategory
        {
            get { return _imageCategory; }
            set { SetProperty(ref _imageCategory, value); }
        }
        public string ValueCategory
        {
            get { return _valueCategory; }
            set { SetProperty(ref _valueCategory, value); }
        }
        public string UnitCategory
        {
            get { return _unitCategory; }
            set { SetProperty(ref _unitCategory, value); }
        }
        public ObservableCollection<Reward> Rewards
        {
            get { return _rewards; }
            set { SetProperty(ref _rewards, value); }
        }
        #endregion



        #region Commands
        /// <summary>
        /// A non-string parameter activates the empty category, which is shown as trips.
        /// </summary>
        public ICommand ActiveCategoryCommand => new Command(category => ExecuteActiveCategory(category as string ?? string.Empty));
        public ICommand ShowRewardCommand => new Command(async reward => await ExecuteShowRewards(reward as Reward));
        #endregion


        #region Execute Methods
        /// <summary>
        /// reward must not be null, since it is dereferenced directly. Unlocked rewards show
        /// TextUnlocked and locked ones show TextLocked, each with its own button text.
        /// </summary>
        public async Task ExecuteShowRewards(Reward reward)
        {
            string messagePopup = reward.IsUnlocked ? reward.TextUnlocked : reward.TextLocked;
            string popupButtonText = reward.IsUnlocked ? "¡Una medalla más!" : "¡Cada vez más cerca!";

            await _popupService.DisplayMessagePopup(
                title: $"Medalla {reward.Name}",
                image: reward.Icon,
                message: messagePopup,
                buttonText: popupButtonText);
        }
        #endregion
    }
}
