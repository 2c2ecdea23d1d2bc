namespace student.UI
{
    /// <summary>
    /// A screen as the shared GUI code sees it; each platform derives its own, holding the real
    /// screen.
    /// </summary>
    public class GenericScreenRef
    {
    }
}
