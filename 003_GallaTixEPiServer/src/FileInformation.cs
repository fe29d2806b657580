using System;
using System.Net;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GallaTix.EPiServer
{
	/// <summary>
	/// Page that relays a file metadata request to the local handler and writes its body back.
	/// </summary>
	public class FileInformation : System.Web.UI.Page
	{
		protected HtmlForm form1;

		protected void Page_Load(object sender, EventArgs e)
		{
			// The relayed request comes from this server's own address, so the caller is checked here.
			if (!Common.IoC.GetFirst<ICrawlerAuthenticator>().HasAccess(new UI.CommandData { UserAgent = Request.UserAgent, UserHostAddress = Request.UserHostAddress }))
				throw new System.Web.HttpException(403, "Access denied by Crawler Authenticator.");
			// Forward the request to the GallaTix meta data extraction module
			// The request is sent to the local address and port this request arrived on,
			// while the Host header keeps it routed to the same site
			string localAddress = Request.ServerVariables["LOCAL_ADDR"];
			int localPort;
			// Without a local address or a numeric port, the request goes to localhost on the
			// public port.
			if (string.IsNullOrEmpty(localAddress) || !int.TryParse(Request.ServerVariables["SERVER_PORT"], out localPort))
			{
				localAddress = "localhost";
				localPort = Request.Url.Port;
			}
			var uriBuilder = new UriBuilder(Request.Url.Scheme, localAddress, localPort, "filemetadata.gallatix", Request.Url.Query);
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
			// Keeps the public authority, so the site's host binding still matches the local
			// request.
			webRequest.Host = Request.Url.Authority;
			webRequest.UserAgent = Request.UserAgent;

			// GetResponse throws on error statuses, and that exception leaves this page unhandled.
			var webResponse = webRequest.GetResponse();
			using (var responseStream = webResponse.GetResponseStream())
			using (var responseStreamReader = new System.IO.StreamReader(responseStream))
			{
				var body = responseStreamReader.ReadToEnd();
				Response.Write(body);
			}
		}
	}
}
