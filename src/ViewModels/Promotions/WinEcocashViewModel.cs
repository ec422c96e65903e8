/*
 * Holds a share command and the text of an invite message that begins with the user's first name
 * from app settings. The command is created on first access and then reused.
 */
using Zalraria.Services.Request;
using Zalraria.Services.Request.Exceptions;
using Zalraria.ViewModels.Base;
using System;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Zalraria.ViewModels.Promotions
{
    public partial class WinEcocashViewModel:BaseViewModel
    {
        #region Private members
        ICommand _shareInviteCodeCommand;
        #endregion

        #region Public members
        public ICommand ShareInviteCodeCommand => _shareInviteCodeCommand ??
            (
            _shareInviteCodeCommand = new Command(() => ExecuteShareInviteCode())
            );
        #endregion

        #region Private fields
        /// <summary>
        /// Built once, when the view model is constructed, so a later change to
        /// AppSettings.FirstName is not picked up. The text ends with a line break.
        /// </summary>
        string ShareMessageText = $"{AppSettings.FirstName} te regala $200 para que seas feliz en tus trayectos. Regístrate en Zalraria y haz tus primeros viajes gratis:{Environment.NewLine}";
        #endregion
    }
}
