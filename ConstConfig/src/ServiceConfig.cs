/*
 * Holds two compile-time constant service base URLs, one with an explicit port.
 */
namespace ConstConfig
{
    public class ServiceConfig
    {
        public const string Host = "http://basics.ser.example";

        public const string UpdateService = "http://update.ser.example:6663/";
    }
}
