namespace Startup
{
    /// <summary>
    /// The one-time start-up hook that infoBar calls before it loads its settings. The code names
    /// no work for it.
    /// </summary>
    public static class StartupHook
    {
        public static void Touch()
        {
        }
    }
}
