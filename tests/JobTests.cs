/*
 * Exercises each job of the movie web part from end to end: rendering the object and embed tags,
 * sizing from the aspect ratio, choosing a movie in the tool pane, applying edited settings, and
 * the cell, row and list connections. Parts and panes come from Host. Movie bytes come from
 * Movies.Make with a signature, a size and embedded component XML. Host.Component is the shared
 * component whose settings and port titles (Selected, Chosen, Month, Pick, Sales, Totals) the
 * assertions name. Connection tests keep the host's order: EnsureInterfaces, then connect, then
 * PartCommunicationInit, then events, then PartCommunicationMain or render.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages.Communication;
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
			// With no movie path the part renders only a prompt to set it up in the designer, not
			// the movie tags.
			Container part = new Container();
			part.ID = "g1";
			part.Width = "400px";
			Assert.Contains("Use the web part designer", Host.Render(part));

			// Both values hold & and quotes so the checks below show they are attribute-encoded as
			// &amp; and &quot; while percent escapes such as %3c pass unchanged; the object and
			// embed tags carry the same text, with ID and name SWF_ plus the part ID.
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
			// GetToolParts recomputes Height from Width and AspectRatio; the default width of
			// 300px times 0.75 gives 225px.
			part.GetToolParts();
			Assert.Equal("300px", part.Width);
			Assert.Equal("225px", part.Height);

			// A bare number counts as pixels: 333 × 0.6 = 199.8, rounded to 200px, and the
			// rendered object tag uses that height.
			part.Width = "333";
			part.AspectRatio = "0.6";
			part.GetToolParts();
			Assert.Equal("200px", part.Height);
			part.SwfSrcPath = "/a.swf";
			Assert.Contains("HEIGHT=\"200px\"", Host.Render(part));

			// A width in other units keeps the height; a width past Int16 still sets it.
			part.Width = "50%";
			part.GetToolParts();
			Assert.Equal("200px", part.Height);
			// 60000 × 0.6 = 36000.
			part.Width = "60000px";
			part.GetToolParts();
			Assert.Equal("36000px", part.Height);
		}

		[Fact]
		public void ChoosesTheMovie()
		{
			Container part = new Container();
			// Set first to show that choosing a movie clears the old FlashVars string.
			part.XlfParams = "old=1";
			Tool tool = Host.OpenPane(part);
			// A 400 × 300 compressed movie whose metadata is Host.Component; its ratio is 300 /
			// 400 = 0.75.
			string url = Host.Document("chosen.swf", Movies.Make("CWS", 400, 300, Host.Component));
			Host.ChooseMovie(tool, url);

			// The movie's embedded component XML becomes XmlParams, and its URL becomes both the
			// source path and the title.
			Assert.Equal(Host.Component, part.XmlParams);
			Assert.Equal("0.75", part.AspectRatio);
			Assert.Equal(url, part.SwfSrcPath);
			Assert.Equal(url, part.Title);
			Assert.Equal("", part.XlfParams);
		}

		[Fact]
		public void ToolPaneShowsAFieldPerSetting()
		{
			Container part = new Container();
			Tool tool = Host.OpenPane(part);
			// A URL with no file behind it leaves an error message in the rendered pane instead of
			// throwing.
			Host.ChooseMovie(tool, "http://localhost/missing.swf");
			string html = Host.Render(tool.ParentToolPane);
			Assert.Contains("Could not find file", html);

			Host.ChooseMovie(tool, Host.Document("form.swf", Movies.Make("CWS", 400, 300, Host.Component)));
			// The first two text boxes come before the component's settings (the second shows the
			// width, 300), so skipping them leaves one box per text setting in component order.
			Assert.Equal(new[] { "title", "target" }, tool.Controls.OfType<TextBox>().Skip(2).Select(t => t.ID));
			// Each control starts at its component default: legend checked, start on 1 January
			// 2025, region S; the six port titles become the part's connection names.
			Assert.True(tool.Controls.OfType<CheckBox>().Single().Checked);
			Assert.Equal(new DateTime(2025, 1, 1), tool.Controls.OfType<Calendar>().Single().SelectedDate);
			Assert.Equal("S", tool.Controls.OfType<DropDownList>().Single().SelectedValue);
			Assert.Equal("300", tool.Controls.OfType<TextBox>().ElementAt(1).Text);
			Assert.Equal(new[] { "Selected", "Chosen", "Month", "Pick", "Sales", "Totals" }, new[] { part.CellConsumerName, part.CellProviderName, part.RowConnectedAtServerName, part.RowProviderName, part.TableConnectedAtServerName, part.TableProviderName });
		}

		[Fact]
		public void AppliesTheSettings()
		{
			Container part = new Container();
			Tool tool = Host.OpenPane(part);
			Host.ChooseMovie(tool, Host.Document("apply.swf", Movies.Make("CWS", 400, 300, Host.Component)));
			// Index 1 is the width box and index 2 the title setting; the title holds & and < to
			// show XML escaping ahead of URL encoding.
			tool.Controls.OfType<TextBox>().ElementAt(1).Text = "500";
			tool.Controls.OfType<TextBox>().ElementAt(2).Text = "R&D <Q1>";
			tool.Controls.OfType<CheckBox>().Single().Checked = false;
			tool.Controls.OfType<Calendar>().Single().SelectedDate = new DateTime(2026, 3, 1);
			tool.Controls.OfType<DropDownList>().Single().SelectedValue = "W";
			// ApplyChanges reads every control back: the cleared box gives 0, and 1 March 2026
			// gives serial 46082 (45658 for 1 January 2025, plus 365, plus 59 days of January and
			// February). Region W goes to FlashVars as W but to the XML as its item index 2, and
			// target keeps its default 120.
			tool.ApplyChanges();

			Assert.Equal("500", part.Width);
			// Each entry is id= and URL-encoded data XML, joined by &, and more entries follow, so
			// only the start is compared.
			Assert.StartsWith("title=" + Data("R&amp;D &lt;Q1&gt;") + "&target=" + Data("120") + "&legend=" + Data("0") + "&start=" + Data("46082") + "&region=" + Data("W") + "&", part.XlfParams);
			Assert.Contains("<default_value>R&amp;D &lt;Q1&gt;</default_value>", part.XmlParams);
			Assert.Contains("<default_value>46082</default_value>", part.XmlParams);
			Assert.Contains("<default_value>2</default_value>", part.XmlParams);
		}

		[Fact]
		public void OffersConnections()
		{
			Container part = Host.Part("g1");
			part.EnsureInterfaces();

			// Six interfaces are registered in this order, each named by kind, SWF_, the part ID
			// and _WPQ_; the cell consumer and cell provider init arguments carry the port titles
			// Selected and Chosen, and the row consumer gives none.
			Assert.Equal(new[] { "ListProvider", "RowProvider", "CellConsumer", "CellProvider", "RowConsumer", "ListConsumer" }.Select(k => k + "_SWF_g1_WPQ_"), part.RegisteredInterfaces.Select(r => r.InterfaceName));
			Assert.Equal(new[] { "IListProvider", "IRowProvider", "ICellConsumer", "ICellProvider", "IRowConsumer", "IListConsumer" }, part.RegisteredInterfaces.Select(r => r.InterfaceType));
			Assert.Equal("Selected", ((CellConsumerInitEventArgs)part.GetInitEventArgs("CellConsumer_SWF_g1_WPQ_")).FieldName);
			Assert.Equal("Chosen", ((CellProviderInitEventArgs)part.GetInitEventArgs("CellProvider_SWF_g1_WPQ_")).FieldName);
			Assert.Null(part.GetInitEventArgs("RowConsumer_SWF_g1_WPQ_"));

			// Registering again is refused by the host, and the error takes the part's place.
			part.EnsureInterfaces();
			string html = Host.Render(part);
			Assert.Equal("The interface ListProvider_SWF_g1_WPQ_ is registered already.", html);
		}

		[Fact]
		public void ConsumesACell()
		{
			Container consumer = Host.Part("g1");
			Container provider = Host.Part("g2");
			consumer.EnsureInterfaces();
			provider.EnsureInterfaces();
			// A provider of another kind, whose interface name names no movie.
			consumer.PartCommunicationConnect("CellConsumer_SWF_g1_WPQ_", null, "CellProviderInterface_WPQ_", ConnectionRunAt.Server);
			// Host.Connect joins the provider's cell interface to the consumer's; after init, a
			// CellReady of 42 reaches the consumer's XlfParams on PartCommunicationMain.
			Host.Connect(provider, consumer, "Cell", ConnectionRunAt.Server);
			consumer.PartCommunicationInit();
			Host.CellProvider(provider).FireCellReady("42");
			consumer.PartCommunicationMain();

			// The provider's client script sets a variable in the consumer's movie through
			// document.SWF_g1, named XWP_CellConsumer_ plus the port title.
			Assert.Contains("function CellProviderPush(value)", Host.CellProvider(provider).ClientJScriptFunction);
			Assert.Contains("document.SWF_g1.SetVariable(\"XWP_CellConsumer_Selected\",value);", Host.CellProvider(provider).ClientJScriptFunction);
			Assert.Contains("selected=" + Data("42"), consumer.XlfParams);
			// The consumer renders its own SWF_g1_Push function, which sets the port-titled
			// variable in its movie.
			Assert.Contains("function SWF_g1_Push(args)\n{\ndocument.SWF_g1.SetVariable(\"Selected\",args);", Host.Render(consumer));
		}

		[Fact]
		public void Provides()
		{
			Container provider = Host.Part("g1");
			provider.EnsureInterfaces();
			// One provider serves a new consumer of each kind in turn, so its Row, List and Cell
			// interfaces are each connected once.
			foreach (string kind in new[] { "Row", "List", "Cell" })
			{
				Container consumer = Host.Part("to" + kind);
				consumer.EnsureInterfaces();
				Host.Connect(provider, consumer, kind, ConnectionRunAt.Server);
				string field = null;
				// Captures the field name the provider announces on init; only the cell provider
				// sends one, the port title Chosen.
				Host.CellProvider(provider).CellProviderInit += (sender, args) => field = args.FieldName;
				provider.PartCommunicationInit();

				string html = Host.Render(provider);
				// The provider renders a VBScript FSCommand handler for its movie that calls the
				// connected consumer's Push function.
				Assert.Contains("Sub SWF_g1_FSCommand(ByVal command, ByVal args)", html);
				Assert.Contains("SWF_to" + kind + "_Push(temp);", html);
				Assert.Equal(kind == "Cell" ? "Chosen" : null, field);
			}
			// After the cell connection the part records, as the string true, that its cell
			// provider is connected.
			Assert.Equal("true", provider.CellProviderIsConnected);
		}

		[Fact]
		public void ConsumesARow()
		{
			Container part = Host.Part("g1");
			part.EnsureInterfaces();
			// The row comes through direct calls to the consumer methods, so the provider named in
			// the interface name is never built.
			part.PartCommunicationConnect("RowConsumer_SWF_g1_WPQ_", null, "RowProvider_SWF_g2_WPQ_", ConnectionRunAt.Server);
			DataTable table = Table("Jan,17");
			RowProviderInitEventArgs init = new RowProviderInitEventArgs();
			init.FieldDisplayList = new[] { "month", "sales" };
			// Init gives the field names; the ready row then becomes data XML with one column per
			// value.
			part.RowProviderInit(this, init);
			RowReadyEventArgs ready = new RowReadyEventArgs();
			ready.Rows = new[] { table.Rows[0] };
			part.RowReady(this, ready);

			Assert.Contains("month=" + HttpUtility.UrlEncode("<data><row><column>Jan</column><column>17</column></row></data>"), part.XlfParams);
			// The rendered push function targets the row port titled Month.
			Assert.Contains("SetVariable(\"Month\",args);", Host.Render(part));
		}

		[Fact]
		public void ConsumesAList()
		{
			Container part = Host.Part("g1");
			ListReadyEventArgs ready = new ListReadyEventArgs();
			ready.List = Table("Jan,17", "Feb,23");
			// ListReady needs no EnsureInterfaces; each table row becomes a row element and each
			// value a column, in column order.
			part.ListReady(this, ready);
			string sales = "sales=" + HttpUtility.UrlEncode("<data><row><column>Jan</column><column>17</column></row><row><column>Feb</column><column>23</column></row></data>");
			Assert.Contains(sales, part.XlfParams);

			// Arguments with no table leave the earlier list data in place.
			part.ListReady(this, new ListReadyEventArgs());
			Assert.Contains(sales, part.XlfParams);
		}

		/// <summary>
		/// Wraps one value as one-row, one-column data XML and URL-encodes it, the form each
		/// FlashVars entry takes; the value is not escaped here, so callers pass XML-escaped text.
		/// </summary>
		internal static string Data(string value)
		{
			return HttpUtility.UrlEncode("<data><row><column>" + value + "</column></row></data>");
		}

		/// <summary>
		/// Builds a table with columns month and sales and one row per comma-split string, so
		/// "Jan,17" gives month Jan and sales 17.
		/// </summary>
		internal static DataTable Table(params string[] rows)
		{
			DataTable table = new DataTable();
			table.Columns.Add("month");
			table.Columns.Add("sales");
			foreach (string row in rows)
			{
				table.Rows.Add(row.Split(','));
			}
			return table;
		}
	}
}
