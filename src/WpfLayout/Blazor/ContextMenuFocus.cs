using System;
using System.Diagnostics;
using System.Threading;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Keeps track of which menu presenter has focus and raises LostFocus only once focus has
    /// stayed away for CheckFocusTime.
    /// </summary>
    public static class ContextMenuFocus
    {
        public delegate void MenuLostFocusHandler();
        public static event MenuLostFocusHandler? LostFocus;

        public static ItemCollectionPresenter? Focused { get; private set; }

        public static bool EnableLog = false;

        [Conditional("DEBUG")]
        public static void Log(string message)
        {
            if (EnableLog)
                Console.WriteLine($"Context Menu Focus - {message}");
        }

        static ContextMenuFocus()
        {
            // The timer starts disabled; it runs only once Change schedules it.
            FocusTimer = new Timer(FocusTimerCallback);
        }

        public static void SetFocused(ItemCollectionPresenter presenter)
        {
            if (Focused != presenter)
            {
                Focused = presenter;
                // disable focus callback in case sub-menu was just opened
                FocusTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }
        }

        public static void ClearFocused(ItemCollectionPresenter presenter)
        {
            if (presenter == Focused)
                // clear focus after delay in case another sub-menu receives focus
                FocusTimer.Change(CheckFocusTime, Timeout.InfiniteTimeSpan);
            else if (Focused is not null)
                // don't clear focus on lost if already set on child menu
                Focused.ForceFocus();
        }

        public static void Reset()
        {
            // clear focus after timeout in case menu was just closed
            FocusTimer.Change(CheckFocusTime, Timeout.InfiniteTimeSpan);
        }

        private static void FocusTimerCallback(object? state)
        {
            // Runs on a timer thread, so LostFocus handlers are not called on the rendering
            // context.
            NotifyLostFocus();
        }

        private static void NotifyLostFocus()
        {
            // Focused is not cleared here; subscribers decide what losing focus means.
            LostFocus?.Invoke();
        }

        private static Timer FocusTimer;

        private static readonly TimeSpan CheckFocusTime = TimeSpan.FromMilliseconds(50);
    }
}
