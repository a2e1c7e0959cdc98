/*
 * Application lifecycle hooks. Only the error handler does anything: it passes each unhandled
 * request exception, taken from Server.GetLastError, to the management Log.Append.
 */
using System;
using System.Web;
using System.Web.SessionState;

using TeldeRen.Db;
using TeldeRen.Db.Manage;

namespace TeldeRen
{
	public class GlobalApplication : HttpApplication
	{
		void Application_Start(Object sender, EventArgs e)
		{
		}

		void Application_End(Object sender, EventArgs e) 
		{
		}
			
		void Application_Error(Object sender, EventArgs e) 
		{
			TeldeRen.Db.Manage.Log.Append(Server.GetLastError());
		}

		void Session_Start(Object sender, EventArgs e) 
		{

		}

		void Session_End(Object sender, EventArgs e) 
		{

		}
		
	}
}
