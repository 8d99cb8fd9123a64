// Stand-in for the device APIs of the Xamarin.Essentials package that the app calls; the served
// package's netstandard build only throws for them. SMS and clipboard keep what the phone would
// send or hold, so the phone (stubs/Device) can show it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // On Android this keeps the activity; the stand-in needs nothing from it.
        public static void Init(object activity, object bundle)
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient)
        {
            Body = body;
            Recipients = new List<string> { recipient };
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static SmsMessage LastMessage { get; private set; }

        public static Task ComposeAsync(SmsMessage message)
        {
            LastMessage = message;
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
    }
}
