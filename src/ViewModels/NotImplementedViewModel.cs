/*
 * Backs a placeholder screen whose only action, the OK command, navigates back. The command is
 * created once and then cached.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Zalraria.ViewModels
{
	public class NotImplementedViewModel : BaseViewModel
	{
		private ICommand okCommand;
		public ICommand OkCommand => okCommand ?? (okCommand = new Command(async () => await ExecuteOkCommand()));

		private async Task ExecuteOkCommand() => await NavigationService.NavigateBackAsync();
	}
}
