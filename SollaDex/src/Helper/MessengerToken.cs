/*
 * Token strings passed to Messenger.Default.Send, so that each message reaches only recipients
 * registered under the same token.
 */
namespace SollaDex.Helper
{
    public class MessengerToken
    {
        public static string NewPolygonID = "newPolygonID";
        public static string Getarea = "getarea";
        public static string ShowPointWindow = "ShowPointWindow";
        public static string FetchTestArea = "fetchTestArea";
        public static string FetchRouteArea = "fetchRouteArea";
    }
}
