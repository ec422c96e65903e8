/*
 * Action and popup kinds. PopupType starts at 1, so its default value 0 names no member.
 */
using Zalraria.Services.Models;

namespace Zalraria.Services.Models
{
    public enum ActionType
    {
        NoAction,
        Url,
        ViewModel,
        UrlSyraRio
    }

    public enum PopupType
    {
        Image = 1,
        Message,
        ImageList
    }
}
