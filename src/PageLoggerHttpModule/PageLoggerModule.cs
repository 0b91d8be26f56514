/*
 * Appends a short summary of each request, except .axd requests, to that request's response. Init
 * subscribes to two pipeline events, but only the AcquireRequestState handler does any work. It
 * reads the session user id, the funcId query value and the client's address and host name, then
 * HTML-encodes each and writes them out separated by <br/> tags.
 */
using System;
using System.Web;
using System.IO;
using Model;

namespace PageLoggerHttpModule
{
    class PageLoggerModule : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
            // Session state is loaded by this stage, which is why the logging runs here and not in
            // BeginRequest.
            context.AcquireRequestState += new EventHandler(context_AcquireRequestState);
        }

        void context_AcquireRequestState(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            // Lowercasing lets the .axd check match any casing, e.g. "/WebResource.AXD".
            string currentPath = context.Request.Path.ToLower();

            // filter those *.axd things
            if (!currentPath.EndsWith(".axd"))
            {
                string userId = "Not Registered";
                // These branches record which was missing, the whole session or only its "userId"
                // entry.
                if (context.Session != null && context.Session["userId"] != null)
                { userId = context.Session["userId"].ToString(); }
                else if (context.Session == null)
                { userId = "SESSION Is NULL Object"; }
                else if (context.Session["userId"] == null)
                { userId = "session[userid] is null"; }

                string funcId = "Init funcId";
                if (context.Request.QueryString["funcId"] != null)
                { funcId = context.Request.QueryString["funcId"].ToString(); }

                LogEntry entry = new LogEntry();
                entry.DateTime = DateTime.Now;
                entry.IpAddress = context.Request.UserHostAddress;
                entry.MachineName = context.Request.UserHostName;
                entry.UserId = userId;
                entry.FunctionId = funcId;
                // Encoding makes session and query-string values display as text rather than
                // markup.
                string entryContent = HttpUtility.HtmlEncode(entry.DateTime.ToString()) + @"<br/>"
                + HttpUtility.HtmlEncode(entry.UserId) + @"<br/>"
                + HttpUtility.HtmlEncode(entry.IpAddress) + @"<br/>"
                + HttpUtility.HtmlEncode(entry.MachineName) + @"<br/>"
                + HttpUtility.HtmlEncode(entry.FunctionId) + @"<br/>";

                context.Response.AppendHeader("Author", @"Jordan Blake");
                // Written before the page handler runs, so this text comes ahead of the page's own
                // output.
                context.Response.Write(entryContent);
            }
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
        }
    }

}
