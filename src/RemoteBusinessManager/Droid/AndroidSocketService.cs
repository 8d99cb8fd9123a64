/*
 * Checks whether a host answers an ICMP ping, and is registered as the Xamarin.Forms dependency
 * for INetworkService.
 */
using Java.Lang;
using Java.Net;
using Plugin.CurrentActivity;
using RemoteBusinessManager.Droid;
using System;
using System.Net.NetworkInformation;
using Application = Android.App.Application;


[assembly: Xamarin.Forms.Dependency(typeof(AndroidSocketService))]
namespace RemoteBusinessManager.Droid
{
    public class AndroidSocketService : INetworkService
    {
        public AndroidSocketService()
        {
        }

        public bool IsServerReachable(string address)
        {
            try
            {
                Ping p = new Ping();
                // Waits up to 7000 ms for a reply before the call gives up.
                PingReply pr = p.Send(address, 7000);
                // Only a successful reply counts as reachable; a timed-out status does not.
                if(pr != null && pr.Status == IPStatus.Success)
                {   
                    System.Console.WriteLine("Status :  "+ pr.Status.ToString() + " \n Time : " + pr.RoundtripTime.ToString() + " \n Address : " + pr.Address?.ToString());
                    return true;
                }
                return false;
            }
            catch(System.Exception)
            {
                // Any exception, such as a host name that cannot be resolved, is reported as
                // unreachable rather than passed to the caller.
                return false;
            }
        }
    }
}
