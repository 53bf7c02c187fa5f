// The start: does SharePoint's part for one page, and no more, with the real classes of src/ and
// the SharePoint stand-in of stubs/ (see README.md).
// Usage: mono example/bin/Example.exe URL... [name=value]...
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace DalveNex.SharePoint.WebParts.Example
{
	public class Program : MarshalByRefObject
	{
		/// <summary>
		/// A consumer interface of a part and the provider interface it gets its data from: one of
		/// another part, or the host's own, with the host's data, when ProviderPart is null.
		/// </summary>
		private class Link
		{
			public Container Part;
			public InterfaceRegistration Consumer;
			public Container ProviderPart;
			public InterfaceRegistration Provider;
			public CellProviderInterface HostCell = new CellProviderInterface();
			public string Title;
			public string HostData;
		}

		private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
		private readonly List<Container> parts = new List<Container>();

		public static void Main(string[] args)
		{
			// A Page can only be made inside an ASP.NET application, here rooted at the folder
			// whose bin/ holds this program.
			string root = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
			Program host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", root);
			host.Run(args, root);
		}

		public void Run(string[] args, string root)
		{
			// The site http://localhost/ holds the files of example/site as its documents.
			SPSite.DocumentFolder = Path.Combine(root, "site");
			HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", "http://localhost/default.aspx", ""), new HttpResponse(TextWriter.Null));
			Page page = new Page();
			page.EnableEventValidation = false;

			List<string> urls = new List<string>();
			foreach (string arg in args)
			{
				int equals = arg.IndexOf('=');
				if (arg.Contains("://") || equals < 1)
				{
					urls.Add(arg);
				}
				else
				{
					this.settings[arg.Substring(0, equals)] = arg.Substring(equals + 1);
				}
			}

			foreach (string url in urls)
			{
				EditPart(page, url);
			}
			Connect();
			foreach (Container part in this.parts)
			{
				// The part's PreRender work, then the part on the page.
				part.GetToolParts();
				Console.WriteLine("== Part " + part.ID);
				Console.WriteLine(Render(part));
			}
		}

		/// <summary>
		/// A new part, edited in its tool pane as a user does: the movie's URL, then the settings.
		/// </summary>
		private void EditPart(Page page, string url)
		{
			Container part = new Container();
			part.ID = "g" + (this.parts.Count + 1);
			this.parts.Add(part);
			Tool tool = (Tool)part.GetToolParts()[2];
			ToolPane pane = new ToolPane();
			pane.SelectedWebPart = part;
			pane.Controls.Add(tool);
			// The page's form holds the pane: its text boxes render only inside one.
			HtmlForm form = new HtmlForm();
			form.Controls.Add(pane);
			page.Controls.Add(form);
			Render(form);

			TextBoxes(tool)[0].Text = url;
			tool.ApplyChanges();

			FlashVars vars = new FlashVars();
			vars.XmlDeserialize(part.XmlParams);
			foreach (Control control in tool.Controls)
			{
				WebControl field = control as WebControl;
				string index = field == null ? null : field.Attributes["XwpIndex"];
				string value;
				if (index != null && this.settings.TryGetValue(SettingId(vars.FlashVarCollection[int.Parse(index)]), out value))
				{
					Type(field, value);
				}
			}
			string width;
			if (this.settings.TryGetValue("width", out width))
			{
				TextBoxes(tool)[1].Text = width;
			}
			tool.ApplyChanges();

			Console.WriteLine("== Tool pane of " + part.ID);
			Console.WriteLine(Render(form));
		}

		private static List<TextBox> TextBoxes(Tool tool)
		{
			List<TextBox> boxes = new List<TextBox>();
			foreach (Control control in tool.Controls)
			{
				if (control is TextBox)
				{
					boxes.Add((TextBox)control);
				}
			}
			return boxes;
		}

		private static string SettingId(object setting)
		{
			if (setting is FlashVars.TextCell)
			{
				return ((FlashVars.TextCell)setting).ID;
			}
			if (setting is FlashVars.DateCell)
			{
				return ((FlashVars.DateCell)setting).ID;
			}
			return ((FlashVars.ListBox)setting).ID;
		}

		private static void Type(WebControl field, string value)
		{
			if (field is TextBox)
			{
				((TextBox)field).Text = value;
			}
			else if (field is CheckBox)
			{
				((CheckBox)field).Checked = value == "1";
			}
			else if (field is Calendar)
			{
				Calendar calendar = (Calendar)field;
				calendar.SelectedDate = DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				calendar.VisibleDate = calendar.SelectedDate;
			}
			else
			{
				((DropDownList)field).SelectedValue = value;
			}
		}

		/// <summary>
		/// Connects the parts in SharePoint's order. A provider interface feeds the consumer
		/// interface of its kind on a later part (connections may not run in a circle); a consumer
		/// interface that no part provides gets the host's data, where an argument names its port.
		/// </summary>
		private void Connect()
		{
			List<Link> links = new List<Link>();
			List<InterfaceRegistration> used = new List<InterfaceRegistration>();
			foreach (Container part in this.parts)
			{
				part.EnsureInterfaces();
				foreach (InterfaceRegistration consumer in part.RegisteredInterfaces)
				{
					if (!consumer.InterfaceType.EndsWith("Consumer"))
					{
						continue;
					}
					Link link = new Link();
					link.Part = part;
					link.Consumer = consumer;
					foreach (Container other in this.parts)
					{
						if (other == part || link.Provider != null)
						{
							break;
						}
						InterfaceRegistration provider = other.RegisteredInterfaces.Find(r => r.InterfaceType == consumer.InterfaceType.Replace("Consumer", "Provider") && !used.Contains(r));
						if (provider != null)
						{
							used.Add(provider);
							link.ProviderPart = other;
							link.Provider = provider;
						}
					}
					string type = consumer.InterfaceType;
					link.Title = type == "ICellConsumer" ? part.CellConsumerName : type == "IRowConsumer" ? part.RowConnectedAtServerName : part.TableConnectedAtServerName;
					if (link.ProviderPart != null || this.settings.TryGetValue(link.Title, out link.HostData))
					{
						links.Add(link);
					}
				}
			}

			// The host's connections first. The host's interface names have no "SWF_", so a part
			// keeps the movie it has. The host's cell provider is joined; rows and lists it hands to
			// the consumer itself.
			foreach (Link link in links.FindAll(l => l.ProviderPart == null))
			{
				string hostInterface = link.Consumer.InterfaceType.Substring(1).Replace("Consumer", "Provider") + "_host_WPQ_";
				link.Part.PartCommunicationConnect(link.Consumer.InterfaceName, null, hostInterface, ConnectionRunAt.Server);
				if (link.Consumer.InterfaceType == "ICellConsumer")
				{
					Join(link.HostCell, link.Consumer.InterfaceObject);
				}
			}
			foreach (Link link in links.FindAll(l => l.ProviderPart != null))
			{
				ConnectionRunAt runAt = RunAt(link.Provider.RunAtOptions, link.Consumer.RunAtOptions);
				link.ProviderPart.PartCommunicationConnect(link.Provider.InterfaceName, link.Part, link.Consumer.InterfaceName, runAt);
				link.Part.PartCommunicationConnect(link.Consumer.InterfaceName, link.ProviderPart, link.Provider.InterfaceName, runAt);
				Join(link.Provider.InterfaceObject, link.Consumer.InterfaceObject);
			}

			foreach (Container part in this.parts)
			{
				part.PartCommunicationInit();
			}
			foreach (Link link in links.FindAll(l => l.ProviderPart == null))
			{
				SendHostData(link);
			}
			foreach (Container part in this.parts)
			{
				part.PartCommunicationMain();
			}

			foreach (Link link in links.FindAll(l => l.Consumer.InterfaceType == "ICellConsumer"))
			{
				PrintField(link.Part, link.Consumer);
				if (link.ProviderPart != null)
				{
					PrintField(link.ProviderPart, link.Provider);
				}
			}
		}

		private static ConnectionRunAt RunAt(ConnectionRunAt provider, ConnectionRunAt consumer)
		{
			if (provider == ConnectionRunAt.ServerAndClient)
			{
				return consumer;
			}
			if (consumer == ConnectionRunAt.ServerAndClient || consumer == provider)
			{
				return provider;
			}
			return ConnectionRunAt.None;
		}

		/// <summary>
		/// Joins the provider's events to the consumer's handlers, and the consumer's to the
		/// provider's.
		/// </summary>
		private static void Join(object provider, object consumer)
		{
			if (consumer is ICellConsumer)
			{
				ICellProvider cellProvider = (ICellProvider)provider;
				ICellConsumer cellConsumer = (ICellConsumer)consumer;
				cellProvider.CellProviderInit += cellConsumer.CellProviderInit;
				cellProvider.CellReady += cellConsumer.CellReady;
				cellConsumer.CellConsumerInit += cellProvider.CellConsumerInit;
			}
			else if (provider is IRowProvider)
			{
				IRowProvider rowProvider = (IRowProvider)provider;
				IRowConsumer rowConsumer = (IRowConsumer)consumer;
				rowProvider.RowProviderInit += rowConsumer.RowProviderInit;
				rowProvider.RowReady += rowConsumer.RowReady;
			}
			else if (provider is IListProvider)
			{
				IListProvider listProvider = (IListProvider)provider;
				IListConsumer listConsumer = (IListConsumer)consumer;
				listProvider.ListProviderInit += listConsumer.ListProviderInit;
				listProvider.ListReady += listConsumer.ListReady;
				listProvider.PartialListReady += listConsumer.PartialListReady;
			}
		}

		/// <summary>
		/// The host's data for a consumer interface, from the argument named by its port's title:
		/// a cell's value; a row's columns, split on ','; a list's rows, split on ';'.
		/// </summary>
		private void SendHostData(Link link)
		{
			string type = link.Consumer.InterfaceType;
			if (type == "ICellConsumer")
			{
				link.HostCell.FireCellReady(link.HostData);
				return;
			}

			DataTable table = Table(link.Part.XmlParams, type == "IRowConsumer" ? "input_row" : "input_set", link.Title, type == "IRowConsumer" ? new string[] { link.HostData } : link.HostData.Split(';'));
			if (type == "IRowConsumer")
			{
				IRowConsumer consumer = (IRowConsumer)link.Consumer.InterfaceObject;
				RowProviderInitEventArgs init = new RowProviderInitEventArgs();
				init.FieldDisplayList = new string[table.Columns.Count];
				for (int i = 0; i < table.Columns.Count; i++)
				{
					init.FieldDisplayList[i] = table.Columns[i].ColumnName;
				}
				consumer.RowProviderInit(this, init);
				RowReadyEventArgs ready = new RowReadyEventArgs();
				ready.Rows = new DataRow[] { table.Rows[0] };
				ready.SelectionStatus = "Standard";
				consumer.RowReady(this, ready);
			}
			else
			{
				ListReadyEventArgs ready = new ListReadyEventArgs();
				ready.List = table;
				((IListConsumer)link.Consumer.InterfaceObject).ListReady(this, ready);
			}
		}

		/// <summary>
		/// The rows as a table whose columns are named by the port's field elements, or col1,
		/// col2...
		/// </summary>
		private static DataTable Table(string xmlParams, string portType, string title, string[] rows)
		{
			List<string> names = new List<string>();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xmlParams);
			foreach (XmlNode port in doc.SelectNodes("/component/port"))
			{
				if (port.SelectSingleNode("type").InnerText == portType && port.SelectSingleNode("title").InnerText == title)
				{
					foreach (XmlNode field in port.SelectNodes("field"))
					{
						names.Add(field.InnerText);
					}
				}
			}

			DataTable table = new DataTable();
			foreach (string row in rows)
			{
				string[] columns = row.Split(',');
				while (table.Columns.Count < columns.Length)
				{
					int i = table.Columns.Count;
					table.Columns.Add(i < names.Count ? names[i] : "col" + (i + 1));
				}
				table.Rows.Add(columns);
			}
			return table;
		}

		private static void PrintField(Container part, InterfaceRegistration cell)
		{
			InitEventArgs args = part.GetInitEventArgs(cell.InterfaceName);
			string field = args is CellConsumerInitEventArgs ? ((CellConsumerInitEventArgs)args).FieldName : args is CellProviderInitEventArgs ? ((CellProviderInitEventArgs)args).FieldName : "(none)";
			Console.WriteLine("== Field of " + cell.InterfaceName + ": " + field);
		}

		private static string Render(Control control)
		{
			StringWriter html = new StringWriter();
			control.RenderControl(new HtmlTextWriter(html));
			return html.ToString();
		}
	}
}
