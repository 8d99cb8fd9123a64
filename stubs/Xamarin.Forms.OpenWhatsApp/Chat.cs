// Stand-in for the Xamarin.Forms.OpenWhatsApp package, and for WhatsApp itself: it keeps what
// would be sent and to whom, so the phone (stubs/Device) can show it.
namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        public static string LastNumber { get; private set; }
        public static string LastMessage { get; private set; }

        public static void Open(string number, string message)
        {
            LastNumber = number;
            LastMessage = message;
        }
    }
}
