/*
 * Drives a phone verification screen. The user requests an SMS code through the profile service,
 * and a countdown timer blocks re-sending until it completes. The entered code is then verified.
 * AllowSendCode, the button labels and the retry text are the bound state, updated by the timer's
 * Ticked and Completed events. A successful verification sets AppSettings.NumberVerified and moves
 * on to the main map view model.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Zalraria.Services.Profile;
using Zalraria.Services.Request.Exceptions;
using Zalraria.Utils;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
	public class PhoneVerificationViewModel : BaseViewModel
	{
		private IProfileService _profileService;
		private TimerPlus _timer;

		private string _code;
		private bool _allowSendCode;
		private string _retryText;
		private string _phoneText;
		private bool _codeSent;
		private string _sendCodeText = "Enviar código";
		private string _verifyCodeText = "Verificar";



		public string Code
		{
			get => _code;
			set => SetProperty(ref _code, value);
		}

		public bool AllowSendCode
		{
			get => _allowSendCode;
			set => SetProperty(ref _allowSendCode, value);
		}

		public string RetryText
		{
			get => _retryText;
			set => SetProperty(ref _retryText, value);
		}

		public string PhoneText
		{
			get => _phoneText;
			set => SetProperty(ref _phoneText, value);
		}

		public bool CodeSent
		{
			get => _codeSent;
			set => SetProperty(ref _codeSent, value);
		}

		public string SendCodeText
		{
			get => _sendCodeText;
			set => SetProperty(ref _sendCodeText, value);
		}

		public string VerifyCodeText
		{
			get => _verifyCodeText;
			set => SetProperty(ref _verifyCodeText, value);
		}


		private void TimerElapsed()
		{
			AllowSendCode = true;
		}


		private void TimerTicked()
		{
			// RemainTime is read as seconds and shown as minutes and seconds, so 75 becomes
			// "01:15".
			RetryText = $"Si no te ha llegado intenta de nuevo en {TimeSpan.FromSeconds(_timer.RemainTime).ToString("mm\\:ss")} o revisa en tu perfil si el número que registraste es correcto.";
		}


		public PhoneVerificationViewModel(IProfileService profileService)
		{
			_profileService = profileService;
		}


		public override Task InitializeAsync(object navigationData)
		{
			// Sending starts out allowed. The timer is created and its events wired before any
			// code is requested.
			AllowSendCode = true;

			InitializeTimer();

			PhoneText = $"Para verificar tu cuenta te enviaremos un código al número {AppSettings.PhoneNumber} que registraste en tu perfil.";

			return base.InitializeAsync(navigationData);
		}


		private void InitializeTimer()
		{
			_timer = new TimerPlus();
			_timer.Ticked += TimerTicked;
			_timer.Completed += TimerElapsed;
		}

		private ICommand _getCodeCommand;
		public ICommand GetCodeCommand => _getCodeCommand ?? (_getCodeCommand = new Command(async () => await ExecuteGetCodeCommand()));

		private async Task ExecuteGetCodeCommand()
		{
			if (IsBusy)
				return;

			if (!AllowSendCode)
				return;

			try
			{
				IsBusy = true;

				SendCodeText = "Enviando...";

				await _profileService.GetVerificationCode();

				// Recreates the timer if it is missing, so StartUpdating always runs on an
				// instance with both events subscribed.
				if (_timer == null)
					InitializeTimer();

				// Sending stays disabled from here until the timer raises Completed, which sets
				// AllowSendCode back to true.
				_timer.StartUpdating(60, 1);

				AllowSendCode = false;
				CodeSent = true;

			}
			catch (HttpRequestException httpEx)
			{
				await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
			}
			catch (InternalServerException ex)
			{
				await DialogService.ShowAlertAsync(ex.Message, "¡Ups!", "OK");
			}
			catch (Exception ex)
			{
				await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
			}
			finally
			{

				IsBusy = false;

				// This runs on failure too, so the label switches to the resend wording even when
				// no code was sent.
				SendCodeText = "Enviar código nuevamente";
			}
		}


		private ICommand _verifyCodeCommand;
		public ICommand VerifyCodeCommand => _verifyCodeCommand ?? (_verifyCodeCommand = new Command(async () => await ExecuteVerifyCodeCommand()));

		private async Task ExecuteVerifyCodeCommand()
		{
			if (IsBusy)
				return;

			try
			{
				IsBusy = true;
				VerifyCodeText = "Espera...";

				await _profileService.VerifyPhoneNumber(Code);

				DialogService.ShowToast("¡Súper! Tu celular fue validado con éxito.", 2500);
				await Task.Delay(500);

				// The flag is set only after the service call returns without throwing. The toast
				// and the short delay come first.
				AppSettings.NumberVerified = true;
			}
			catch (HttpRequestException httpEx)
			{
				await DialogService.ShowAlertAsync(httpEx.Message, "¡Ups!", "OK");
			}
			catch (ServiceAuthenticationException serviceEx)
			{
				Console.Write(serviceEx);
				// An authentication failure clears the stored settings and returns to the home
				// view model instead of showing an alert.
				AppSettings.Clear();
				await NavigationService.NavigateToAsync<HomeViewModel>();
			}
			catch (InternalServerException ex)
			{
				await DialogService.ShowAlertAsync(ex.Message, "¡Ups!", "OK");
			}
			catch (Exception ex)
			{
				await DialogService.ShowAlertAsync("No pudimos completar esa petición.", "¡Ups!", "OK");
			}
			finally
			{
				IsBusy = false;
				VerifyCodeText = "Verificar";
			}

			// This check sits after the finally block, so IsBusy is already false when it runs.
			// ExecuteGoToMapCommand returns early while busy, so calling it inside the try would
			// not navigate. Because the flag is read from settings, a number verified earlier also
			// leads to the map.
			if (AppSettings.NumberVerified)
				await ExecuteGoToMapCommand();
		}


		private ICommand goToMapCommand;
		public ICommand GoToMapCommand => goToMapCommand ?? (goToMapCommand = new Command(async () => await ExecuteGoToMapCommand()));

		public async Task ExecuteGoToMapCommand()
		{
			if (IsBusy)
				return;

			await NavigationService.NavigateToAsync<MainViewModel>();
		}
	}
}
