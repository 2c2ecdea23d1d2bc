namespace TcpLib
{
    /// <summary>
    /// One web connection handed to a WebModule. The modules and DelaySend only take it as a
    /// parameter; nothing here calls a member of it.
    /// </summary>
    public class Websvc
    {
    }
}
