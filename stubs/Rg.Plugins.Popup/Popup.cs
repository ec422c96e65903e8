// Stand-in for the Rg.Plugins.Popup package (not served here): popup pages and a popup stack that
// the screen shows on top of the current page. Animations are kept as settings and not played.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), new ScaleAnimation());

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>Pushed popups, the one on top last.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; set; } = new PopupNavigationImpl();
    }

    public class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>
        /// Returns an already completed task and never reads animate, so the page appears at once
        /// in this stub, unlike Rg.Plugins.Popup, which plays the page's Animation before
        /// completing when animate is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            page.Parent = Application.Current?.MainPage;
            _stack.Add(page);
            ((IPageController)page).SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an already completed task and never reads animate, so the top popup is removed
        /// at once in this stub, unlike Rg.Plugins.Popup, which plays its out animation first when
        /// animate is true.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
