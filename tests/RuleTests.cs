/*
 * Pins down the rules the jobs rest on: how spreadsheet date serials map to dates, that a list
 * default is an item index, which property types get an entry, how component XML and FlashVars
 * strings are written, how names are encoded in scripts, how movies are read from a URL, and what
 * stays when a new movie can't replace the old. FlashVars and its cells are tested on their own.
 * The rest go through Host parts and movies built by Movies.Make.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages.Communication;
using Xunit;

namespace DalveNex.SharePoint.WebParts.Tests
{
	/// <summary>
	/// The rules the jobs rest on, related cases together.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void DateSerialsCountTheSpreadsheetsLeapDay()
		{
			// Serial 1 is 1 January 1900 and serial 59 is 28 February.
			Assert.Equal(new DateTime(1900, 1, 1), new FlashVars.DateCell("1").Calendar.SelectedDate);
			Assert.Equal(new DateTime(1900, 2, 28), new FlashVars.DateCell("59").Calendar.SelectedDate);
			// 60 is the spreadsheet's 29 Feb 1900, taken as 1 March.
			Assert.Equal(new DateTime(1900, 3, 1), new FlashVars.DateCell("60").Calendar.SelectedDate);
			Assert.Equal(new DateTime(1900, 3, 1), new FlashVars.DateCell("61").Calendar.SelectedDate);

			// Serials on either side of the extra leap day are written back unchanged, both as
			// FlashVars data and as the XML default.
			foreach (string serial in new[] { "59", "61" })
			{
				FlashVars.DateCell date = new FlashVars.DateCell(serial);
				date.ID = "d";
				Assert.Equal("d=" + JobTests.Data(serial), date.FlashVarsSerialize());
				Assert.Contains("<default_value>" + serial + "</default_value>", date.XmlSerialize());
			}
			// Text that is not a number fails construction with this message.
			Assert.StartsWith("Calendar could not be created", Assert.Throws<Exception>(() => new FlashVars.DateCell("soon")).Message);
		}

		[Fact]
		public void ListDefaultIsAnItemIndex()
		{
			// Each value has a name attribute and a content; default 2.0 is read as index 2, the
			// third item, whose content c&lt;d decodes to c<d.
			FlashVars.ListBox list = new FlashVars.ListBox(Property("<value name=\"A\">a</value><value name=\"B\">b</value><value name=\"C &amp; &quot;D&quot;\">c&lt;d</value><default_value>2.0</default_value>"));
			Assert.Equal("c<d", list.DropDown.SelectedValue);
			// The value is escaped again inside the data XML, and the default is written back as
			// the whole index 2.
			Assert.Equal("r=" + JobTests.Data("c&lt;d"), list.FlashVarsSerialize());
			Assert.EndsWith("<value name=\"C &amp; &quot;D&quot;\">c&lt;d</value><default_value>2</default_value></property>", list.XmlSerialize());

			// A value without a name attribute makes construction fail.
			Assert.StartsWith("ListBox could not be created", Assert.Throws<Exception>(() => new FlashVars.ListBox(Property("<value>a</value><default_value>0</default_value>"))).Message);
		}

		[Fact]
		public void OtherPropertyTypesAreSkipped()
		{
			FlashVars vars = new FlashVars();
			vars.XmlDeserialize("<component><start_filename>s</start_filename><sizex>1</sizex><sizey>1</sizey>"
				+ "<property><id>a</id><title>A</title><type>string</type><default_value>x</default_value></property>"
				+ "<property><id>c</id><title>C</title><type>color</type><default_value>red</default_value></property>"
				+ "<property><id>b</id><title>B</title><type>number</type><default_value>1</default_value></property></component>");
			// The color property gets no entry, so only a and b count.
			Assert.Equal(2, vars.FlashVarCollection.Count);

			Panel pane = new Panel();
			foreach (WebControl control in vars.GenerateControls())
			{
				pane.Controls.Add(control);
			}
			TextBox b = pane.Controls.OfType<TextBox>().Last();
			// The field for b carries XwpIndex 1, its place among the kept entries once color is
			// dropped.
			Assert.Equal("1", b.Attributes["XwpIndex"]);
			b.Text = "7";
			// ReadControls takes the edited text back, so b serializes as 7 while a keeps its
			// default x.
			vars.ReadControls(pane.Controls);
			Assert.Equal("a=" + JobTests.Data("x") + "&b=" + JobTests.Data("7"), vars.FlashVarsSerialize());
		}

		[Fact]
		public void ComponentXmlRoundTrips()
		{
			FlashVars vars = new FlashVars();
			vars.XmlDeserialize(Host.Component);
			// Host.Component's movie size gives ratio 0.75, and writing the parsed component gives
			// back the input exactly.
			Assert.Equal("0.75", vars.swfAspectRatio);
			Assert.Equal(Host.Component, vars.XmlSerialize());

			FlashVars empty = new FlashVars();
			// Empty input gives an empty result and no entries, while a component lacking
			// start_filename and sizey throws.
			Assert.Equal("", empty.XmlDeserialize(""));
			Assert.Empty(empty.FlashVarCollection);
			Assert.StartsWith("Could not deserialize", Assert.Throws<Exception>(() => empty.XmlDeserialize("<component><sizex>1</sizex></component>")).Message);
		}

		[Fact]
		public void FlashVarsStringHoldsEachEntry()
		{
			FlashVars vars = new FlashVars();
			vars.XmlDeserialize(Host.Component);
			string settings = "title=" + JobTests.Data("Sales") + "&target=" + JobTests.Data("120") + "&legend=" + JobTests.Data("1") + "&start=" + JobTests.Data("45658") + "&region=" + JobTests.Data("S");
			// The five settings are followed by six more entries, each led by &, that stay empty
			// until a connection fills them.
			Assert.Equal(settings + "&&&&&&", vars.FlashVarsSerialize());

			FlashVars.CellConsumer cell = new FlashVars.CellConsumer();
			// The cell value's & is XML-escaped before URL encoding, as <Jan> becomes &lt;Jan&gt;
			// in the row and table columns.
			cell.Value = "4&2";
			vars.SetCellConsumer(cell);
			vars.SetRowConnectedAtServer(JobTests.Table("<Jan>,17").Rows[0]);
			vars.SetTableConnectedAtServer(JobTests.Table("<Jan>,17", "Feb,23"));
			string row = "<row><column>&lt;Jan&gt;</column><column>17</column></row>";
			Assert.Equal(settings + "&selected=" + JobTests.Data("4&amp;2") + "&&month=" + HttpUtility.UrlEncode("<data>" + row + "</data>") + "&&sales=" + HttpUtility.UrlEncode("<data>" + row + "<row><column>Feb</column><column>23</column></row></data>") + "&", vars.FlashVarsSerialize());
		}

		[Fact]
		public void NamesInScriptsAreEncoded()
		{
			// The consumer's port title holds a quote and a closing script tag, written
			// XML-escaped in the component.
			Container consumer = Host.Part("g1", Host.Component.Replace("<title>Selected</title>", "<title>a\"b&lt;/script&gt;</title>"));
			Container provider = Host.Part("g2");
			consumer.EnsureInterfaces();
			provider.EnsureInterfaces();
			Host.Connect(provider, consumer, "Cell", ConnectionRunAt.Server);
			consumer.PartCommunicationInit();

			// In script strings the quote gets a backslash and < and > become \x3C and \x3E, in
			// both the provider's client function and the consumer's push function.
			string encoded = "a\\\"b\\x3C/script\\x3E";
			Assert.Contains("SetVariable(\"XWP_CellConsumer_" + encoded + "\",value);", Host.CellProvider(provider).ClientJScriptFunction);
			Assert.Contains("SetVariable(\"" + encoded + "\",args);", Host.Render(consumer));
		}

		[Fact]
		public void ReadsMovies()
		{
			// Host.Request gives HttpContext.Current a request, kept here to pass to Open after
			// the current context is cleared.
			Host.Request();
			HttpContext request = HttpContext.Current;
			// WebRequest reads System.Web's settings of the current request, which exist only in an
			// ASP.NET application.
			HttpContext.Current = null;
			SwfMetadataReader plain = new SwfMetadataReader();
			string file = Path.Combine(Host.Site, "plain.swf");
			// FWS marks an uncompressed movie and CWS a zlib-compressed one; 640 × 480 gives ratio
			// 480 / 640 = 0.75.
			File.WriteAllBytes(file, Movies.Make("FWS", 640, 480, "<component/>"));
			// A file URL is refused with ArgumentException, while the same bytes served over HTTP
			// are read, metadata included.
			Assert.Throws<ArgumentException>(() => plain.Open(request, new Uri(file).AbsoluteUri));
			Assert.True(plain.Open(request, Serve(File.ReadAllBytes(file))));
			Assert.Equal("<component/>", plain.metadata);
			Assert.Equal("0.75", plain.aspectratio);

			SwfMetadataReader compressed = new SwfMetadataReader();
			// 300 wide by 600 high gives ratio 600 / 300 = 2.
			Assert.True(compressed.Open(request, Host.Document("tall.swf", Movies.Make("CWS", 300, 600, Host.Component))));
			Assert.Equal(Host.Component, compressed.metadata);
			Assert.Equal("2", compressed.aspectratio);

			SwfMetadataReader bare = new SwfMetadataReader();
			// A movie with no component metadata still opens, leaving metadata null.
			Assert.True(bare.Open(request, Host.Document("bare.swf", Movies.Make("FWS", 100, 100, null))));
			Assert.Null(bare.metadata);

			// Bytes without a movie signature make Open return false, including a GIF header long
			// enough to be read.
			Assert.False(new SwfMetadataReader().Open(request, Host.Document("note.txt", Encoding.ASCII.GetBytes("not a movie"))));
			Assert.False(new SwfMetadataReader().Open(request, Host.Document("logo.gif", Encoding.ASCII.GetBytes("GIF89a" + new string('x', 40)))));
		}

		[Fact]
		public void ClientRunConnectionKeepsItsScript()
		{
			Container part = Host.Part("g1");
			part.EnsureInterfaces();
			// A connection run at the client still renders the push function.
			part.PartCommunicationConnect("CellConsumer_SWF_g1_WPQ_", null, "CellProvider_SWF_g2_WPQ_", ConnectionRunAt.Client);
			Assert.Contains("function SWF_g1_Push(args)", Host.Render(part));
		}

		[Fact]
		public void MovieStaysWhenTheNewOneCannotBeUsed()
		{
			// Outside an ASP.NET application a field with an ID can't render, so this movie has none.
			string component = "<component><start_filename>k</start_filename><sizex>4</sizex><sizey>3</sizey><port><id>chosen</id><title>Chosen</title><type>output</type></port></component>";
			Container part = new Container();
			Tool tool = Host.OpenPane(part);
			string movie = Host.Document("kept.swf", Movies.Make("CWS", 400, 300, component));
			Host.ChooseMovie(tool, movie);

			// A text document can't be read as a movie, so the source path and component XML stay
			// as they were.
			Host.ChooseMovie(tool, Host.Document("notes.txt", Encoding.ASCII.GetBytes("not a movie")));
			Assert.Equal(movie, part.SwfSrcPath);
			Assert.Equal(component, part.XmlParams);

			// With a connection recorded, switching even to a readable movie is refused: path,
			// aspect ratio and connections stay, and the pane shows the message.
			part.CellProviderIsConnected = "true";
			part.Connections = "g1,g2";
			Host.ChooseMovie(tool, Host.Document("other.swf", Movies.Make("FWS", 100, 100, null)));
			Assert.Equal(movie, part.SwfSrcPath);
			Assert.Equal("0.75", part.AspectRatio);
			Assert.Equal("g1,g2", part.Connections);
			Assert.Contains("You must first remove any web part connections before switching visualizations.", Host.Render(tool.ParentToolPane));
		}

		/// <summary>
		/// Serves the bytes once from a web server on this machine and gives their URL.
		/// </summary>
		private static string Serve(byte[] bytes)
		{
			// Port 0 lets the system pick a free port, which is released and then used in the
			// HttpListener prefix.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string url = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			HttpListener server = new HttpListener();
			server.Prefixes.Add(url);
			server.Start();
			// Answers only the first request with the bytes and then closes the listener; the
			// prefix covers every path, so the file name added to the URL is not checked.
			server.BeginGetContext(result =>
			{
				HttpListenerResponse response = server.EndGetContext(result).Response;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
				server.Close();
			}, null);
			return url + "plain.swf";
		}

		/// <summary>
		/// Wraps the given values and default in a list-type property with id r and title R and
		/// returns its element.
		/// </summary>
		private static System.Xml.XmlNode Property(string values)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<property><id>r</id><title>R</title><type>list</type>" + values + "</property>");
			return doc.DocumentElement;
		}
	}
}
