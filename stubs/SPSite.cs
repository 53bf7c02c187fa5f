// Stand-in for SharePoint (the host, which can't be had here): the site of a request and its
// documents. The documents are the files under the folder that SPSite.DocumentFolder names.
using System;
using System.IO;
using System.Web;

namespace Microsoft.SharePoint
{
	public class SPSite
	{
		/// <summary>
		/// The setting that names the folder holding the site's documents.
		/// </summary>
		public static string DocumentFolder = "";

		public SPSite(string url)
		{
			this.RootWeb = new SPWeb(url);
		}

		public SPWeb RootWeb { get; private set; }
	}

	public class SPWeb
	{
		public SPWeb(string url)
		{
			this.Url = url;
		}

		public string Url { get; private set; }

		/// <summary>
		/// The document at an absolute or server-relative URL of this site.
		/// </summary>
		public SPFile GetFile(string url)
		{
			string path = Uri.UnescapeDataString(new Uri(new Uri(this.Url + "/"), url).AbsolutePath);
			return new SPFile(Path.Combine(SPSite.DocumentFolder, path.TrimStart('/')));
		}
	}

	public class SPFile
	{
		private readonly string path;

		public SPFile(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// A missing document throws.
		/// </summary>
		public byte[] OpenBinary()
		{
			return File.ReadAllBytes(this.path);
		}
	}
}

namespace Microsoft.SharePoint.WebControls
{
	public class SPControl
	{
		/// <summary>
		/// The site of the request: its root web's URL is the request's scheme://host[:port].
		/// </summary>
		public static SPSite GetContextSite(HttpContext context)
		{
			return new SPSite(context.Request.Url.GetLeftPart(UriPartial.Authority));
		}
	}
}
