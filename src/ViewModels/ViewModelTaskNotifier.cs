/*
 * Holds three bindable flags marking long operations in progress. Each setter uses the base
 * SetProperty, so PropertyChanged fires only when a flag actually changes value.
 */
namespace Zalraria.ViewModels
{
    public class ViewModelTaskNotifier : BaseViewModel_NotifyPropertyChanged
    {
        private bool _isRunning;
        public bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        private bool _isUpdatingScootersForStation;
        public bool IsUpdatingScootersForStation
        {
            get => _isUpdatingScootersForStation;
            set => SetProperty(ref _isUpdatingScootersForStation, value);
        }

        private bool _isCancelingBooking;
        public bool IsCancelingBooking
        {
            get => _isCancelingBooking;
            set => SetProperty(ref _isCancelingBooking, value);
        }
    }
}
