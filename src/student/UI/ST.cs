namespace student.UI
{
    /// <summary>
    /// Strings shown to the user.
    /// </summary>
    public static class ST
    {
        public const string CONNECT_SELECT = "Select your class:";
    }
}
