/*
 * Maps message-box calls onto the browser's alert and confirm dialogs through JavaScript interop.
 * Init must run first, because it stores the runtime in a static field shared by every call. Until
 * then, alerts are skipped and confirms count as accepted. Caption and icon are accepted but never
 * sent to the browser, and each button choice becomes either an alert or a two-way confirm.
 */
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace System.Windows
{
    public static class DialogBox
    {
        /// <summary>
        /// Stays null until Init runs, and one value is shared by all callers.
        /// </summary>
        private static IJSRuntime? JSRuntime;

        public static void Init(IJSRuntime jsRuntime)
        {
            JSRuntime = jsRuntime;
        }

        public static async Task<MessageBoxResult> Show(string messageBoxText)
        {
            await ShowAlert(messageBoxText);
            return MessageBoxResult.OK;
        }

        public static async Task<MessageBoxResult> Show(string messageBoxText, string caption)
        {
            await ShowAlert(messageBoxText);
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// YesNoCancel falls under YesNo because confirm has only two outcomes, so Cancel is never
        /// returned for it. Any other button value falls back to a plain alert. For example, with
        /// OKCancel, if the user presses OK, confirm returns true and the result is OK.
        /// </summary>
        public static async Task<MessageBoxResult> Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    await ShowAlert(messageBoxText);
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    return (await ShowConfirm(messageBoxText) ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                case MessageBoxButton.YesNoCancel:
                case MessageBoxButton.YesNo:
                    return (await ShowConfirm(messageBoxText) ? MessageBoxResult.Yes : MessageBoxResult.No);
                default:
                    await ShowAlert(messageBoxText);
                    return MessageBoxResult.OK;
            }
        }

        /// <summary>
        /// Uses the same mapping as the three-argument overload, and icon has no effect.
        /// </summary>
        public static async Task<MessageBoxResult> Show(string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    await ShowAlert(messageBoxText);
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    return (await ShowConfirm(messageBoxText) ? MessageBoxResult.OK : MessageBoxResult.Cancel);
                case MessageBoxButton.YesNoCancel:
                case MessageBoxButton.YesNo:
                    return (await ShowConfirm(messageBoxText) ? MessageBoxResult.Yes : MessageBoxResult.No);
                default:
                    await ShowAlert(messageBoxText);
                    return MessageBoxResult.OK;
            }
        }

        /// <summary>
        /// Without a runtime this returns at once and shows nothing.
        /// </summary>
        private static async Task ShowAlert(string messageBoxText)
        {
            if (JSRuntime != null)
                await JSRuntime.InvokeAsync<object>("alert", messageBoxText);
        }

        private static async Task<bool> ShowConfirm(string messageBoxText)
        {
            // Without a runtime this returns true, so OKCancel yields OK and YesNo yields Yes.
            return (JSRuntime == null || await JSRuntime.InvokeAsync<bool>("confirm", messageBoxText));
        }
    }
}
