namespace WpfLayout
{
    /// <summary>
    /// What the browser reports of itself, kept once the first element has rendered.
    /// </summary>
    public static class SystemTools
    {
        public static string UserAgent { get; private set; } = string.Empty;

        public static string AppVersion { get; private set; } = string.Empty;

        public static void Initialize(string userAgent, string appVersion)
        {
            UserAgent = userAgent;
            AppVersion = appVersion;
        }
    }
}
