namespace classmon.Mon
{
    /// <summary>
    /// What differs between the platforms that the back end runs on.
    /// </summary>
    public static class Porting
    {
        /// <summary>
        /// The device kind sent at join and login.
        /// </summary>
        public static string device
        {
            get { return MonClient.is_droid ? "android" : "windows"; }
        }
    }
}
