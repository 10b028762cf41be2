// Stand-in for Rg.Plugins.Popup: popup pages on one app-wide popup stack, shown above the current page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>Whether a tap on the background closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The app's popup stack. Runs on the calling thread.</summary>
    public sealed class PopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        private PopupNavigation() { }

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        /// <summary>
        /// animate is ignored, and the returned task has already completed. Rg.Plugins.Popup plays
        /// the page's animation before its task completes.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            try
            {
                if (page == null)
                    throw new ArgumentNullException(nameof(page));
                if (stack.Contains(page))
                    throw new InvalidOperationException("The popup page is already shown.");

                if (page.Parent == null && global::Xamarin.Forms.Application.Current != null)
                    page.Parent = global::Xamarin.Forms.Application.Current;
                page.IsPlatformEnabled = true;
                stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        public Task PopAllAsync(bool animate = true)
        {
            try
            {
                while (stack.Count > 0)
                {
                    var page = stack[stack.Count - 1];
                    page.SendDisappearing();
                    stack.Remove(page);
                }
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation nav, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopAllPopupAsync(this INavigation nav, bool animate = true)
        {
            return PopupNavigation.Instance.PopAllAsync(animate);
        }
    }
}
