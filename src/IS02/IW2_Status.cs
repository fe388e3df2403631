/*
 * Holds the connection states a status value can take.
 */
namespace com.dormetro.IS02
{
    public class IW2_Status
    {
        public enum connection_status
        {
            Connected,
            Disconnected,
            Offline,

        }
    }
}
