/*
 * Tests whether a host URL can be fetched by downloading its whole body synchronously. Returns
 * false, after logging the message, on any exception, including a malformed URL.
 */
using System;
using System.Net;
using Android.Util;

namespace ServiceTimesheet.App.Native.Services
{
	public static class Reachability
	{
		public static bool CheckInternet (string Host)
		{
			try {
				using (WebClient client = new WebClient()) {
					Uri link = new Uri(Host);
					client.Encoding = System.Text.Encoding.UTF8;
					client.DownloadString(link);
					return true;
				}
			}
			catch(Exception ex) {
				Log.Debug("Reachability.CheckInternet", $"Could not reach {Host} exception:{ex.Message}");
				return false;
			}
		}
	}
}
