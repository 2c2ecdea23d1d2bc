namespace TcpLib {
public enum Wmethod
{
    /// <summary>
    /// NONE sits at zero, so a default Wmethod means no method chosen.
    /// </summary>
    NONE,
    GET,
    POST,
    HEAD,
    PROPFIND,
    PROPPATCH,
    MKCOL,
    DELETE,
    PUT,
    COPY,
    MOVE,
    LOCK,
    UNLOCK,
    OPTIONS,
}
}
