using System;
using System.IO;
using System.Web;
using System.Web.UI;
using DalveNex.SharePoint.WebParts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalveNex.SharePoint.WebParts.Tests
{
	/// <summary>
	/// One test for each job of the part, through Container and Tool as the host joins them.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void ShowsTheDashboard()
		{
			Container part = new Container();
			part.ID = "g1";
			part.Width = "400px";
			Assert.Contains("Use the web part designer", Host.Render(part));

			part.SwfSrcPath = "/movies/a.swf?x=1&y=\"2\"";
			part.XlfParams = "title=%3cdata%3e&n=\"1\"";
			string html = Host.Render(part);
			Assert.Contains("ID=\"SWF_g1\"", html);
			Assert.Contains("name=\"SWF_g1\"", html);
			Assert.Contains("WIDTH=\"400px\"", html);
			Assert.Contains("<PARAM NAME=movie VALUE=\"/movies/a.swf?x=1&amp;y=&quot;2&quot;\">", html);
			Assert.Contains("<EMBED src=\"/movies/a.swf?x=1&amp;y=&quot;2&quot;\"", html);
			Assert.Contains("<PARAM NAME=FlashVars VALUE=\"title=%3cdata%3e&amp;n=&quot;1&quot;\">", html);
			Assert.Contains("FlashVars=\"title=%3cdata%3e&amp;n=&quot;1&quot;\"", html);
		}

		[Fact]
		public void SizesFromTheMovie()
		{
			Container part = new Container();
			part.AspectRatio = "0.75";
			part.GetToolParts();
			Assert.Equal("300px", part.Width);
			Assert.Equal("225px", part.Height);

			part.Width = "333";
			part.AspectRatio = "0.6";
			part.GetToolParts();
			Assert.Equal("200px", part.Height);
			part.SwfSrcPath = "/a.swf";
			Assert.Contains("HEIGHT=\"200px\"", Host.Render(part));
		}
	}

	/// <summary>
	/// What the host does around the parts in these tests.
	/// </summary>
	internal static class Host
	{
		public static string Render(Control control)
		{
			StringWriter html = new StringWriter();
			control.RenderControl(new HtmlTextWriter(html));
			return html.ToString();
		}
	}
}
