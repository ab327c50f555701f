/*
 * Keeps a process-wide disable counter for drag and drop: each Enable(false) increments it, each
 * Enable(true) decrements it down to zero, and only zero counts as enabled.
 */
namespace WpfLayout
{
    public static class DragDropTools
    {
        static int DisableCount
        {
            get; set;
        } = 0;

        public static bool IsEnabled
        {
            get
            {
                return 0 == DisableCount;
            }
        }

        public static void Enable(bool isEnabled)
        {
            if (isEnabled)
            {
                if (0 < DisableCount)
                {
                    DisableCount--;
                }
            }
            else
            {
                DisableCount++;
            }
        }
    }

}
