using System;
using System.Net;
using System.Windows;
using System.Windows.Threading;

using static RENVATRA.AppUtilities;
using RENVATRA.Dialogs;

namespace RENVATRA
{
	public static class Internet
	{
		public static bool AssertInternetConnection(IProxySettings proxy, ref bool autoDial)
		{
			return AssertInternetConnection(proxy, true, ref autoDial);
		}

		public static bool AssertInternetConnection(IProxySettings proxy, bool dialIfModem, ref bool autoDial)
		{
			// Each successful dial adds 1 and a failed dial adds 5, so dialing is tried at most
			// five times and stops right after the first failure.
			int connectAttempts = 0;

			// The loop ends only on a successful test, when the user cancels a dialog, or when
			// there is no modem retry and no proxy to adjust.
			while (true)
			{
				// Set the proxy before we test the connection, either
				// using the provided settings, or the system's default
				// settings.
				Exception error;
				error = SetWebProxy(proxy);
				if (error != null) // setting proxy failed
				{
					AppLog.WriteLine("Internet.AssertInternetConnection: " + error.Message);
					AppLog.WriteLine("\tShowing ProxySettingsDialog");
					if (!
						Application.Current.Dispatcher.InvokeSafe<bool>(
							() =>
						{
							ProxySettingsDialog dialog = new ProxySettingsDialog(proxy)
							{
								Flash = error.Message
							};
							return (dialog.ShowDialog() ?? false);
						}))
						return false;
					continue; // retry setting the proxy
				}

				// test the connection
				error = TestConnection();
				if (error == null)
					return true; // successful connection

				// no connection
				// prompt for change of settings
				InternetConnectionState flags;
				// The return value is ignored, so only the flags are used to decide between modem
				// and proxy handling.
				NativeMethods.InternetGetConnectedState(out flags, 0);
				if ((flags & InternetConnectionState.Modem) != 0)
				{
					AppLog.WriteLine("Internet.AssertInternetConnection: connects using modem.");

					if (dialIfModem && (connectAttempts < 5))
					{
						// Setting autoDial to true skips the prompt for this call and for later
						// ones, because it is passed by ref.
						if (UserPermitsDialingModem(ref autoDial))
						{
							AppLog.WriteLine("Internet.AssertInternetConnection: dialing the modem.");

							if (InternetDialModem())
							{
								// successfully dialed the modem
								++connectAttempts;
								continue; // retry the test connection
							}
							else
							{
								// failed to dial the modem
								connectAttempts += 5;
								continue; // retry the test connection
							}
						}
						else
						{
							AppLog.WriteLine("Internet.AssertInternetConnection: user does not want to dial modem.");
						}
					}
				}

				// If we use a proxy, see if the user wants to adjust those
				// settings and/or retry the connection
				if (
					((flags & InternetConnectionState.Proxy) != 0)
					|| proxy.ProxyUseProxy
					)
				{
					AppLog.WriteLine("\tShowing ProxySettingsDialog");
					if (!
						Application.Current.Dispatcher.InvokeSafe<bool>(
						delegate
						{
							ProxySettingsDialog dialog = new ProxySettingsDialog(proxy);
							return (dialog.ShowDialog() ?? false);
						}))
						break;
				}
				else
					break;
			}

			return false;
		}

		public static bool InternetDialModem()
		{
			return NativeMethods.InternetAutodial(0, IntPtr.Zero);
		}

		public static bool InternetHangupModem()
		{
			return NativeMethods.InternetAutodialHangup(0);
		}

		public static Exception SetWebProxy(IProxySettings settings)
		{
			try
			{
				if (settings.ProxyUseProxy)
				{
					WebProxy proxy = new WebProxy(settings.ProxyHost, settings.ProxyPort);
					if (settings.ProxyLogin)
					{
						proxy.Credentials = new NetworkCredential(settings.ProxyUsername, settings.ProxyPassword);
					}

					proxy.BypassList = settings.ProxyBypassList;

					WebRequest.DefaultWebProxy = proxy;
				}
				else
				{
					// Without custom settings, requests use the system's default proxy.
					WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
				}

				return null;
			}
			catch (Exception ex)
			{
				return ex;
			}
		}

		private static Exception TestConnection()
		{
			Uri URI = new Uri(RENVATRA.Properties.Settings.Default.renvatra_globals_ConnectionTestUri);
			WebRequest webReq = null;
			WebResponse webResp = null;

			try
			{
				webReq = WebRequest.Create(URI);
				webResp = webReq.GetResponse();
			}
			catch (Exception ex)
			{
				return ex;
			}
			finally
			{
				if (webResp != null)
				{
					webResp.Close();
				}

				// Only the response needs closing; clearing the request reference has no further
				// effect.
				webReq = null;
			}

			return null;
		}

		private static bool UserPermitsDialingModem(ref bool autoDial)
		{
			if (autoDial)
				return true;

			// This message box is created and shown on the calling thread, without going through
			// the dispatcher.
			ForbiddableMessageBox mb = new ForbiddableMessageBox();
			mb.Title = AppUtilities.AppTitle;
			mb.Message = AppUtilities.AppTitle + " is attempting to connect\r\nto the internet. Can " + AppUtilities.AppTitle + "\r\ndial your default internet connection?";
			mb.ForbidMessage = "Dial without asking me again.";
			bool? result = mb.ShowDialog();
			// "Don't ask again" is kept only with a yes, so a no never turns into dialing without
			// asking.
			if (mb.Forbid && result == true)
				autoDial = true;
			return (result ?? false);
		}
	}
}
