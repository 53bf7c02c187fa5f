using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace DalveNex.SharePoint.WebParts.Tests
{
	/// <summary>
	/// What the host does around the parts in these tests: the request, the site's documents, the
	/// tool pane and the connections.
	/// </summary>
	internal static class Host
	{
		/// <summary>
		/// Component XML with one setting of each kind and one port of each kind.
		/// </summary>
		public const string Component = "<component><start_filename>d.swf</start_filename><sizex>400</sizex><sizey>300</sizey>"
			+ "<property><id>title</id><title>Title</title><type>string</type><default_value>Sales</default_value></property>"
			+ "<property><id>target</id><title>Target</title><type>number</type><default_value>120</default_value></property>"
			+ "<property><id>legend</id><title>Legend</title><type>boolean</type><default_value>1</default_value></property>"
			+ "<property><id>start</id><title>Start</title><type>date</type><default_value>45658</default_value></property>"
			+ "<property><id>region</id><title>Region</title><type>list</type><value name=\"North\">N</value><value name=\"South\">S</value><value name=\"West\">W</value><default_value>1</default_value></property>"
			+ "<port><id>selected</id><title>Selected</title><type>input</type><field>value</field></port>"
			+ "<port><id>chosen</id><title>Chosen</title><type>output</type></port>"
			+ "<port><id>month</id><title>Month</title><type>input_row</type></port>"
			+ "<port><id>pick</id><title>Pick</title><type>output_row</type></port>"
			+ "<port><id>sales</id><title>Sales</title><type>input_set</type></port>"
			+ "<port><id>totals</id><title>Totals</title><type>output_set</type></port></component>";

		public static readonly string Site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dalvenex-site-" + Guid.NewGuid().ToString("N"))).FullName;

		/// <summary>
		/// A request of a page of the site http://localhost/, whose documents are the files of Site.
		/// </summary>
		public static void Request()
		{
			SPSite.DocumentFolder = Site;
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/default.aspx", ""), new HttpResponse(TextWriter.Null));
		}

		/// <summary>
		/// Puts a movie into the site and gives its URL.
		/// </summary>
		public static string Document(string name, byte[] bytes)
		{
			File.WriteAllBytes(Path.Combine(Site, name), bytes);
			return "http://localhost/" + name;
		}

		public static string Render(Control control)
		{
			StringWriter html = new StringWriter();
			control.RenderControl(new HtmlTextWriter(html));
			return html.ToString();
		}

		/// <summary>
		/// The part's Tool in a tool pane whose selected part it is, rendered once.
		/// </summary>
		public static Tool OpenPane(Container part)
		{
			Tool tool = (Tool)part.GetToolParts()[2];
			ToolPane pane = new ToolPane();
			pane.SelectedWebPart = part;
			pane.Controls.Add(tool);
			Render(pane);
			return tool;
		}

		/// <summary>
		/// Types the URL into the source box and applies the pane.
		/// </summary>
		public static void ChooseMovie(Tool tool, string url)
		{
			Request();
			tool.Controls.OfType<TextBox>().First().Text = url;
			tool.ApplyChanges();
		}

		/// <summary>
		/// A part with the movie of the component XML chosen in its pane.
		/// </summary>
		public static Container Part(string id, string component = Component)
		{
			Container part = new Container();
			part.ID = id;
			ChooseMovie(OpenPane(part), Document(id + ".swf", Movies.Make("CWS", 400, 300, component)));
			return part;
		}

		/// <summary>
		/// Connects the provider interface of a kind (Cell, Row, List) of one part to the consumer
		/// interface of that kind on another: both sides, then the cell events.
		/// </summary>
		public static void Connect(Container provider, Container consumer, string kind, ConnectionRunAt runAt)
		{
			InterfaceRegistration from = provider.RegisteredInterfaces.Find(r => r.InterfaceType == "I" + kind + "Provider");
			InterfaceRegistration to = consumer.RegisteredInterfaces.Find(r => r.InterfaceType == "I" + kind + "Consumer");
			provider.PartCommunicationConnect(from.InterfaceName, consumer, to.InterfaceName, runAt);
			consumer.PartCommunicationConnect(to.InterfaceName, provider, from.InterfaceName, runAt);
			if (kind == "Cell")
			{
				ICellProvider cellProvider = (ICellProvider)from.InterfaceObject;
				ICellConsumer cellConsumer = (ICellConsumer)to.InterfaceObject;
				cellProvider.CellReady += cellConsumer.CellReady;
				cellProvider.CellProviderInit += cellConsumer.CellProviderInit;
				cellConsumer.CellConsumerInit += cellProvider.CellConsumerInit;
			}
		}

		/// <summary>
		/// The part's cell provider interface, as it registered it.
		/// </summary>
		public static CellProviderInterface CellProvider(Container part)
		{
			return (CellProviderInterface)part.RegisteredInterfaces.Find(r => r.InterfaceType == "ICellProvider").InterfaceObject;
		}
	}

	/// <summary>
	/// Makes test movies from bytes.
	/// </summary>
	internal static class Movies
	{
		/// <summary>
		/// A movie of width x height pixels, "FWS" plain or "CWS" compressed, with its metadata in
		/// tag 667 unless metadata is null.
		/// </summary>
		public static byte[] Make(string signature, int width, int height, string metadata)
		{
			// The frame size: 5 bits giving the field size (16), then four 16-bit twip values.
			string bits = "10000";
			foreach (int twips in new int[] { 0, width * 20, 0, height * 20 })
			{
				bits += Convert.ToString(twips, 2).PadLeft(16, '0');
			}
			bits = bits.PadRight(72, '0');
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			for (int i = 0; i < bits.Length; i += 8)
			{
				writer.Write(Convert.ToByte(bits.Substring(i, 8), 2));
			}
			writer.Write((ushort)(24 << 8));
			writer.Write((ushort)1);
			// A tag before the metadata, which the walk skips.
			writer.Write((ushort)((9 << 6) | 3));
			writer.Write(new byte[] { 255, 255, 255 });
			if (metadata != null)
			{
				byte[] xml = Encoding.ASCII.GetBytes(metadata);
				writer.Write((ushort)((667 << 6) | 0x3f));
				writer.Write(xml.Length);
				writer.Write(xml);
			}
			writer.Write((ushort)0);
			byte[] content = body.ToArray();

			MemoryStream file = new MemoryStream();
			BinaryWriter header = new BinaryWriter(file);
			header.Write(Encoding.ASCII.GetBytes(signature));
			header.Write((byte)10);
			header.Write(8 + content.Length);
			if (signature == "CWS")
			{
				DeflaterOutputStream zlib = new DeflaterOutputStream(file);
				zlib.IsStreamOwner = false;
				zlib.Write(content, 0, content.Length);
				zlib.Finish();
			}
			else
			{
				header.Write(content);
			}
			return file.ToArray();
		}
	}
}
