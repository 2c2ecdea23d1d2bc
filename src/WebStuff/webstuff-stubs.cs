/*
 * These types have constructors and static send methods that take arguments but have empty bodies,
 * so calling them changes nothing.
 */
using TcpLib;
namespace WebStuff
{
    class Stub
    {
        public Stub()
        {
        }
    }
    public class DelaySend
    {
        public DelaySend(Websvc w, string student)
        {
        }
  
        public static void send_all(string msg)
        {
        }
        public static void send_all_global(string msg)
        {
        }
    }
}
