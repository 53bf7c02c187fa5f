/*
 * Holds the settings for one Flash movie as an ordered list of typed entries, and converts that
 * list between three forms: the component XML, ASP.NET input controls and a URL-encoded name=value
 * string for the movie. XmlDeserialize fills FlashVarCollection from the XML, putting editable
 * properties first and ports after them. GenerateControls builds controls for the properties and
 * tags each control with its entry's position, and ReadControls uses that position to copy posted
 * values back into the same entries. Server-side table, row and cell-consumer data are handed in
 * through the Set methods. FlashVarsSerialize includes that data only when it has been set, and
 * XmlSerialize writes the component XML back out. Entries are told apart by comparing their
 * runtime type name strings, so the nested class names are part of the format.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Data;
using System.Security;
using ICSharpCode.SharpZipLib.Zip;


namespace DalveNex.SharePoint.WebParts
{
	/// <summary>
	/// Nested classes are named "FlashVars+ClassName" by GetType().ToString(), and that is the form
	/// the switch statements below compare against.
	/// </summary>
	public class FlashVars
	{
		#region FlashVarClasses: these classes directly represent the Flash variables

		/// <summary>
		/// A property whose value is kept as a string. NumberCell and CheckBoxCell reuse its fields
		/// and its XmlSerialize.
		/// </summary>
		public class TextCell
		{
			public string ID;
			public string Label;
			public string Type;
			public string Value;

			public TextCell()
			{
			}

			/// <summary>
			/// Builds a property element containing id, title, type and default_value. ID, Label
			/// and Value pass through SecurityElement.Escape so that characters such as &amp; and
			/// &lt; cannot break the XML. XmlDeserialize reads this element back into the same
			/// subclass, chosen by its type text.
			/// </summary>
			public string XmlSerialize()
			{
				string retVal = "<property>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
										retVal = retVal + "<default_value>" + SecurityElement.Escape(this.Value) + "</default_value>";
				retVal = retVal + "</property>";
				return retVal;
			}
		}

		/// <summary>
		/// Adds no members. Only its runtime type differs, and that selects a numeric-checked
		/// TextBox in GenerateControls and its own branch in ReadControls.
		/// </summary>
		public class NumberCell : TextCell
		{
			public NumberCell()
			{
			}
		}

		/// <summary>
		/// Adds no members. Value "1" means checked, and ReadControls writes back either "1" or
		/// "0".
		/// </summary>
		public class CheckBoxCell : TextCell
		{
			public CheckBoxCell()
			{
			}
		}

		public class DateCell
		{
			public string ID;
			public string Label;
			public string Type;
			public Calendar Calendar;

			/// <summary>
			/// Converts an Excel-style day serial into a selected Calendar date. The string is
			/// parsed as a double and rounded to an int, then one is subtracted. From 60 onwards
			/// one more is subtracted, and the result is added as days to 1 Jan 1900. For example,
			/// serial 1 gives 0 days, which is 1 Jan 1900, and serial 61 gives 59 days, which is 1
			/// Mar 1900. Any parse or date failure is rethrown as a plain Exception that keeps only
			/// the message.
			/// </summary>
			public DateCell(string date)
			{
				try
				{
					int jdate = Convert.ToInt32(Convert.ToDouble(date)) - 1;
					if (jdate >= 60){ //there is no 29th feb 1900, excel interprets this as a valid day so step back by one 
						jdate = jdate - 1;
					}
         
					System.DateTime dt = new System.DateTime(1900,1,1);
					dt = dt.AddDays(jdate);
					this.Calendar = new Calendar(); 
					this.Calendar.SelectedDate = dt; 
					this.Calendar.SelectionMode = CalendarSelectionMode.Day;
					this.Calendar.VisibleDate = this.Calendar.SelectedDate;
				}
				catch (Exception e)
				{
					throw new Exception("Calendar could not be created " + e.Message);
				}
			}

			/// <summary>
			/// Reverses the constructor's conversion. Whole days since 1 Jan 1900 are counted, plus
			/// one, and from 60 onwards one more is added. For example, 1 Mar 1900 is 59 days,
			/// giving 60 and then 61, which the constructor turns back into 1 Mar. The serial is
			/// wrapped in data/row/column and returned as urlencoded ID=urlencoded XML.
			/// </summary>
			public string FlashVarsSerialize()
			{
				string retVal = "<data>";
				////Excel Dates Start on the 1/1/1900, and have buggy time calculation
				// so must calc the time difference from excel bug date
         
				System.DateTime dt_start = new System.DateTime(1900,1,1);
				// ts.Days counts whole days only, so any time of day on SelectedDate is dropped.
				TimeSpan ts = this.Calendar.SelectedDate - dt_start;
				int jdate = ts.Days + 1;//convert days to dates range = 0-((days-1)+1)
         
					if (jdate >= 60){ //1900 is not a leap year in reality, but excel counts a 29th feb
																		//so dates from day 60 on are out by one
						jdate = jdate + 1;
					}

				retVal = retVal + "<row>";
				retVal =  retVal + "<column>" + jdate.ToString() + "</column>";
				retVal =  retVal + "</row>";

				retVal = retVal + "</data>";

				retVal = System.Web.HttpUtility.UrlEncode(this.ID) + "=" + System.Web.HttpUtility.UrlEncode(retVal);
				return retVal;
			}
         
			/// <summary>
			/// This uses the same day-to-serial conversion as FlashVarsSerialize, but it writes the
			/// value as a property element so that XmlDeserialize can read it back into a DateCell.
			/// </summary>
			public string XmlSerialize()
			{
				System.DateTime dt_start = new System.DateTime(1900,1,1);
				TimeSpan ts = this.Calendar.SelectedDate - dt_start;
				int jdate = ts.Days + 1;//convert days to dates range = 0-((days-1)+1)
      
				if (jdate >= 60) //1900 is not a leap year in reality, but excel counts a 29th feb
					//so dates from day 60 on are out by one
				{
					jdate = jdate + 1;
				}

				string retVal = "<property>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
										// The serial number goes in default_value, so the DateCell
										// constructor can read it back when the XML is
										// deserialized.
										retVal = retVal + "<default_value>" + jdate.ToString() + "</default_value>";
				retVal = retVal + "</property>";
				return retVal;
			}
		}

		/// <summary>
		/// An input port. Fields holds the port's field elements as raw XML, and Type defaults to
		/// "input" so that the port is read back into this class.
		/// </summary>
		public class CellConsumer
		{
			public string	ID;         
			public string  Label;
			public string	Value;
			public string	Fields;
			public string  Type = "input";

			public string XmlSerialize()
			{
				string retVal = "<port>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
				// Fields is already XML taken from OuterXml, so it is appended without escaping.
				retVal = retVal + this.Fields;       
				retVal = retVal + "</port>";
				return retVal;
			}
		}

		/// <summary>
		/// An output_set port kept as the whole port element's outer XML. XmlSerialize writes it
		/// back verbatim, and FlashVarsSerialize writes nothing for it.
		/// </summary>
		public class TableProvider
		{
			public string	xml;
		}

		/// <summary>
		/// An output_row port kept verbatim in the same way as TableProvider.
		/// </summary>
		public class RowProvider
		{
			public string	xml;
		}

		/// <summary>
		/// An output port. XmlDeserialize also stores it in _CellProvider, which GetCellProvider
		/// returns.
		/// </summary>
		public class CellProvider
		{
			public string	ID;         
			public string  Label;
			public string	Fields;
			public string  Type = "output";

			public string XmlSerialize()
			{
				string retVal = "<port>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
				retVal = retVal + this.Fields;       
				retVal = retVal + "</port>";
				return retVal;
			}
		}

		/// <summary>
		/// A "list" property shown as a DropDownList. Its value is the selected item's Value, and
		/// the XML stores the selected index.
		/// </summary>
		public class ListBox
		{
			public string		ID;
			public string		Label;
			public string		Type;
			public DropDownList DropDown;

			/// <summary>
			/// Reads id, type and title from the property element, and adds one item per value
			/// child, using the name attribute as the text and the inner text as the value.
			/// default_value is parsed as a double and then converted to Int16 to give the
			/// SelectedIndex. For example, "2" selects the third item. A missing child element
			/// causes an exception, which is rethrown with a "ListBox could not be created"
			/// message.
			/// </summary>
			public ListBox(System.Xml.XmlNode node)
			{
				try
				{
					this.ID					= node.SelectSingleNode("id").InnerText;
					this.Type				= node.SelectSingleNode("type").InnerText;
					this.Label				= node.SelectSingleNode("title").InnerText;
					this.DropDown			= new DropDownList();

					System.Web.UI.WebControls.ListItem li;
					System.Xml.XmlNodeList xnl		= node.SelectNodes("value");

					for	(int i = 0; i < xnl.Count; i += 1)
					{
						System.Xml.XmlNode xn = xnl.Item(i);

						li = new System.Web.UI.WebControls.ListItem();
						li.Text			= xn.Attributes["name"].Value;
						li.Value		= xn.InnerText;
						this.DropDown.Items.Add(li);
					}

					this.DropDown.SelectedIndex = Convert.ToInt16(Convert.ToDouble(node.SelectSingleNode("default_value").InnerText));
				}
				catch (Exception e)
				{
					throw new Exception("ListBox could not be created: " + e.Message);
				}
				
			}

			/// <summary>
			/// Sends the selected item's Value, not its index, as a single data/row/column cell
			/// keyed by ID.
			/// </summary>
			public string FlashVarsSerialize()
			{
				string retVal = "<data>";
								retVal = retVal + "<row>";
										retVal = retVal + "<column>" + SecurityElement.Escape(this.DropDown.SelectedValue) + "</column>";
								retVal = retVal + "</row>";
				retVal = retVal + "</data>";
				retVal = System.Web.HttpUtility.UrlEncode(this.ID) + "=" + System.Web.HttpUtility.UrlEncode(retVal);
				return retVal;
			}
         
			/// <summary>
			/// Writes every item back as a value element with a name attribute. The index of the
			/// current selection becomes default_value, so a selection made by the user becomes the
			/// new default when the XML is saved.
			/// </summary>
			public string XmlSerialize()
			{
				string retVal = "<property>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";

				foreach(ListItem li in this.DropDown.Items)
				{
											retVal = retVal + "<value name=\"" + SecurityElement.Escape(li.Text) + "\">" + SecurityElement.Escape(li.Value) + "</value>";
				}

				retVal = retVal + "<default_value>" + this.DropDown.SelectedIndex + "</default_value>";
				retVal = retVal + "</property>";
				return retVal;
			}
		}

		/// <summary>
		/// An input_set port that receives a whole DataTable from the server. The port description
		/// and the data are written by separate methods.
		/// </summary>
		public class TableConnectedAtServer
		{
			public string	ID;
			public string	Label;
			public string	Value;
			public string	Fields;
			public string	Type = "input_set";
			public DataTable Table;
			/// <summary>
			/// A non-null Table argument takes precedence over the Table field. If both are null,
			/// dt.Rows throws. Each DataRow becomes a row element and each column value becomes an
			/// escaped column element. For example, 2 rows of 3 columns give 2 row elements with 3
			/// columns each.
			/// </summary>
			public string FlashVarsSerialize(DataTable Table)
			{
				string retVal = "";
				System.Data.DataTable dt;

				if (Table != null)
				{
					dt = Table;
				}
				else 
				{
					dt = this.Table;
				}

				retVal = "<data>";
				foreach(System.Data.DataRow dr in dt.Rows) 
				{
					retVal = retVal + "<row>";
					for (int x = 0; x < dt.Columns.Count; x += 1)
					{
						retVal = retVal + "<column>" + SecurityElement.Escape(dr[x].ToString()) + "</column>";
					}
					retVal = retVal + "</row>";
				}

				retVal = retVal + "</data>";

				// The whole data XML is URL-encoded and then prefixed with the encoded ID, giving
				// a single name=value pair.
				retVal = System.Web.HttpUtility.UrlEncode(retVal);
				retVal = System.Web.HttpUtility.UrlEncode(this.ID) + "=" + retVal;
				return retVal ;
			}

			public string XmlSerialize(System.Data.DataTable Table)
			{
				string retVal = "<port>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
				retVal = retVal + this.Fields;       
				retVal = retVal + "</port>";
				return retVal;
			}
		}

		/// <summary>
		/// An input_row port that receives a single DataRow from the server.
		/// </summary>
		public class RowConnectedAtServer
		{
			public string		ID;
			public string		Label;
			public string		Value;
			public string		Fields;
			public string		Type = "input_row";
			public DataRow		Row;

			/// <summary>
			/// A non-null Row argument takes precedence over the Row field. When both are null the
			/// method throws. Every item of the row becomes one escaped column element inside a
			/// single row element.
			/// </summary>
			public string FlashVarsSerialize(System.Data.DataRow Row)
			{
				System.Data.DataRow dr;
				if (Row != null)
				{
					dr = Row;
				}
				else 
				{
					dr = this.Row;
				}

				string retVal = "";

				if (dr == null)
				{
					throw new Exception("Can not serialze RowConnectedAtServer, object has not been constructed properly");
				}
				retVal = "<data>";
								retVal = retVal + "<row>";
				for (int x = 0; x < dr.ItemArray.GetLength(0); x += 1)
				{
										retVal = retVal + "<column>" + SecurityElement.Escape(dr[x].ToString())  + "</column>";
				}
								retVal = retVal + "</row>";
				retVal = retVal + "</data>";

				retVal = System.Web.HttpUtility.UrlEncode(retVal);
				retVal = System.Web.HttpUtility.UrlEncode(this.ID) + "=" + retVal;
				return retVal ;
			}

			/// <summary>
			/// Only the port description is written here. The row data itself goes out through
			/// FlashVarsSerialize.
			/// </summary>
			public string XmlSerialize(System.Data.DataRow Row)
			{
				string retVal = "<port>";
										retVal = retVal + "<id>" + SecurityElement.Escape(this.ID) + "</id>";   
										retVal = retVal + "<title>" + SecurityElement.Escape(this.Label) + "</title>";
										retVal = retVal + "<type>" + this.Type + "</type>";
				retVal = retVal + this.Fields;       
				retVal = retVal + "</port>";
				return retVal;

			}
		}

		/// <summary>
		/// A plain value holder with Type, Label and raw Xml fields.
		/// </summary>
		public struct NotSupported
		{
			public string	Type;
			public string	Label;
			public string	Xml;
		}

		#endregion

		#region FlashVarsFunctions

		/// <summary>
		/// The ordered entries. An entry's position is the XwpIndex that ties a generated control
		/// back to it, so the order must not change between GenerateControls and ReadControls.
		/// </summary>
		public ArrayList FlashVarCollection;
		/// <summary>
		/// These server-side inputs are null until the Set methods are called. FlashVarsSerialize
		/// skips the matching ports while they are unset.
		/// </summary>
		private DataTable         _tableConnectedAtServer = null;
		private DataRow           _rowConnectedAtServer = null;
		private CellConsumer _CellConsumer = null;
		private CellProvider _CellProvider = null;
		/// <summary>
		/// These names are filled from the port titles by XmlDeserialize.
		/// </summary>
		public string TableConnectedAtServerName = "";
		public string RowConnectedAtServerName = "";
		public string TableProviderName = "";
		public string RowProviderName = "";
		public string CellConsumerName = "";
		public string CellProviderName = "";
		public string swfFileName = "";
		/// <summary>
		/// Height divided by width, stored as a string. XmlDeserialize sets it; until then it stays
		/// "1".
		/// </summary>
		public string swfAspectRatio = "1";
		/// <summary>
		/// The raw text of sizex and sizey from the XML, written back unchanged by XmlSerialize.
		/// They are null, and so written as empty, if XmlDeserialize has not run.
		/// </summary>
		private string sizex;
		private string sizey;

		public FlashVars()
		{
			this.FlashVarCollection = new ArrayList();
		}

		public void SetTableConnectedAtServer(DataTable Table)
		{
			this._tableConnectedAtServer = Table;
		}

		public void SetCellConsumer(CellConsumer Cell)
		{
			this._CellConsumer = Cell;
		}

		public void SetRowConnectedAtServer(DataRow Row)
		{
			this._rowConnectedAtServer = Row;
		}
		public CellProvider GetCellProvider()
		{
			return this._CellProvider;
		}

		/// <summary>
		/// For every item, this returns four controls in a fixed order: label, empty panel, input,
		/// ruler (the dotted divider). x counts every collection entry, including ports and types
		/// that produce no control. The XwpIndex attribute therefore equals the entry's position in
		/// FlashVarCollection, and ReadControls depends on that.
		/// </summary>
		public ArrayList GenerateControls()	
		{
			ArrayList retVal = new ArrayList();
			Label label;
			Panel ruler;
			Panel panel;
			TextBox tp;

			int x = 0;
			foreach (object value in this.FlashVarCollection)
			{
				// The lowercased full type name is compared. Port entries and unmatched types fall
				// to default and add no controls, but x still advances.
				switch (value.GetType().ToString().ToLower())
				{
					case "dalvenex.sharepoint.webparts.flashvars+textcell":
						TextCell tc = (TextCell)value;

						tp						= new TextBox();
						tp.Text					= tc.Value;
						
						tp.Attributes.Add("XwpType", "TextCell");
						tp.Attributes.Add("XwpIndex", x.ToString());
						tp.Attributes.Add("label", tc.Label);
            tp.Attributes.Add("class", "UserInput");
            tp.Attributes.Add("style", "margin:5px;");
						
						// The control ID is the property's id, so it must be unique among the
						// generated controls.
						tp.ID					= tc.ID;
						label = new Label();

						label.Text= tc.Label;


						ruler			= new Panel();
						panel			= new Panel();
						ruler.Attributes.Add("class", "UserDottedLine");
						ruler.Attributes.Add("width", "100%");
						
						retVal.Add(label);
						retVal.Add(panel);
						retVal.Add(tp);
						retVal.Add(ruler);
						
						break;
					case "dalvenex.sharepoint.webparts.flashvars+numbercell":
						NumberCell nc = (NumberCell)value;

						tp						= new TextBox();
						tp.Text					= nc.Value;
						
						tp.Attributes.Add("XwpType", "NumberCell");
						tp.Attributes.Add("XwpIndex", x.ToString());
						tp.Attributes.Add("label", nc.Label);
            tp.Attributes.Add("class", "UserInput");
            tp.Attributes.Add("style", "margin:5px;");
						// Client-side only: the browser alerts and refocuses when the text is not
						// a plain number. The server accepts whatever text is posted.
						tp.Attributes.Add("onblur", "if(parseFloat(this.value,10)!=(this.value*1)) {alert('Please Enter a Numberic Value'); this.focus();}");
						
						tp.ID					= nc.ID;
						label = new Label();

						label.Text = nc.Label;


						ruler			= new Panel();
						panel			= new Panel();
						ruler.Attributes.Add("class", "UserDottedLine");
						ruler.Attributes.Add("width", "100%");
						
						retVal.Add(label);
						retVal.Add(panel);
						retVal.Add(tp);
						retVal.Add(ruler);
						
						break;

					case "dalvenex.sharepoint.webparts.flashvars+checkboxcell":
						CheckBoxCell cb = (CheckBoxCell)value;

						CheckBox cbp			= new CheckBox();


            cbp.Attributes.Add("XwpType", "CheckBoxCell");
            cbp.Attributes.Add("XwpIndex", x.ToString());
						cbp.Attributes.Add("label", cb.Label);
            cbp.Attributes.Add("class", "UserInput");
            cbp.Attributes.Add("style", "margin:5px;");
						// Only the exact string "1" starts the box checked. Any other value leaves
						// it unchecked.
						if (cb.Value == "1")
						{
							cbp.Checked				= true;
						}
						cbp.ID					= cb.ID;

						label = new Label();

						label.Text = cb.Label;


						ruler			= new Panel();
						panel			= new Panel();
						ruler.Attributes.Add("class", "UserDottedLine");
						ruler.Attributes.Add("width", "100%");
						
						retVal.Add(label);
						retVal.Add(panel);
						retVal.Add(cbp);
						retVal.Add(ruler);
						
						break;

					case "dalvenex.sharepoint.webparts.flashvars+datecell":
						DateCell dc = (DateCell)value;

						// The entry's own Calendar instance is returned as the control, so the
						// entry and the page share one object.
						dc.Calendar.Attributes.Add("XwpType", "DateCell");
						dc.Calendar.Attributes.Add("XwpIndex", x.ToString());
            dc.Calendar.Attributes.Add("style", "margin:5px;");

						label = new Label();
						label.Text = dc.Label;


						ruler			= new Panel();
						panel			= new Panel();
						ruler.Attributes.Add("class", "UserDottedLine");
						ruler.Attributes.Add("width", "100%");
						
						retVal.Add(label);
						retVal.Add(panel);
						retVal.Add(dc.Calendar);
						retVal.Add(ruler);
						
						break;

					case "dalvenex.sharepoint.webparts.flashvars+listbox":

						ListBox lb = (ListBox)value;
						// As with the Calendar, the entry's own DropDownList is returned as the
						// control.
						lb.DropDown.Attributes.Add("XwpType", "ListBox");
						lb.DropDown.Attributes.Add("XwpIndex", x.ToString());
            lb.DropDown.Attributes.Add("style", "margin:5px;");
						label = new Label();
						label.Text = lb.Label;


						ruler			= new Panel();
						panel			= new Panel();
						ruler.Attributes.Add("class", "UserDottedLine");
						ruler.Attributes.Add("width", "100%");
						
						retVal.Add(label);
						retVal.Add(panel);
						retVal.Add(lb.DropDown);
						retVal.Add(ruler);
						break;

					default:
						break;
				}
				// Incremented for every entry, including those that made no control, so XwpIndex
				// always equals the collection position.
				x++;
			}

			return retVal;
		}

		/// <summary>
		/// Copies posted values back into the entries, using the XwpType and XwpIndex attributes
		/// added by GenerateControls. It throws at once when the collection is empty.
		/// </summary>
		public void ReadControls(ControlCollection ControlCollection)
		{
			if (this.FlashVarCollection.Count < 1)
			{
				throw new Exception("Could not Read Controls, FlashVarsCollection has no elements");
			}

			try
			{
				int x;
				foreach (Control c in ControlCollection)
				{
					// Only controls from the System.Web.UI.WebControls namespace are considered.
					// Controls without an XwpType attribute match no case and are ignored.
					if (c.GetType().ToString().IndexOf("System.Web.UI.WebControls") > -1)
					{

						WebControl pc = (WebControl)c;
						//Check for attributes flag
						string attrFlag = pc.Attributes["XwpType"];

						switch (attrFlag)
						{
							case "TextCell":
								// If XwpIndex points at an entry of a different class, the cast
								// fails. That failure is rethrown below as "Could not read
								// controls".
								x = Convert.ToInt16(pc.Attributes["XwpIndex"]);
								TextBox tp = (TextBox)pc;
								TextCell tc = (TextCell)this.FlashVarCollection[x];
								tc.Value = tp.Text;
								// Removing and reinserting the same object at x keeps the entry in
								// its position, so later XwpIndex values stay valid.
								this.FlashVarCollection.RemoveAt(x);
								this.FlashVarCollection.Insert(x, tc);
								break;

							case "NumberCell":
								x = Convert.ToInt16(pc.Attributes["XwpIndex"]);
								TextBox np = (TextBox)pc;
								NumberCell nc = (NumberCell)this.FlashVarCollection[x];
								nc.Value = np.Text;
								this.FlashVarCollection.RemoveAt(x);
								this.FlashVarCollection.Insert(x, nc);
								break;

							case "CheckBoxCell":
								x = Convert.ToInt16(pc.Attributes["XwpIndex"]);
								CheckBox cbp = (CheckBox)pc;
								CheckBoxCell cb = (CheckBoxCell)this.FlashVarCollection[x];
								if (cbp.Checked)
								{
									cb.Value = "1";
								}
								else
								{
									cb.Value = "0";
								}
								this.FlashVarCollection.RemoveAt(x);
								this.FlashVarCollection.Insert(x, cb);
								break;

							case "DateCell":
								x = Convert.ToInt16(pc.Attributes["XwpIndex"]);
								Calendar ca = (Calendar)pc;
								DateCell dc = (DateCell)this.FlashVarCollection[x];
								// The posted Calendar's date is copied into the stored Calendar,
								// which DateCell.FlashVarsSerialize reads.
								dc.Calendar.SelectedDate = ca.SelectedDate;
								this.FlashVarCollection.RemoveAt(x);
								this.FlashVarCollection.Insert(x,dc);
								break;

							case "ListBox":
								x = Convert.ToInt16(pc.Attributes["XwpIndex"]);
								DropDownList dl = (DropDownList)pc;
								ListBox lb = (ListBox)this.FlashVarCollection[x];
								// The posted drop-down replaces the stored one, so the ListBox's
								// FlashVarsSerialize and XmlSerialize read the user's selection.
								lb.DropDown = dl;
								this.FlashVarCollection.RemoveAt(x);
								this.FlashVarCollection.Insert(x,lb);
								break;
						}
					}
				}

			}
			catch (Exception e)
			{
				// The original exception is kept as the inner exception.
				throw new Exception("Could not read controls: " + e.Message,e);
			}
		}

		/// <summary>
		/// Joins each entry's name=value pair with "&amp;", in collection order, to build the
		/// variable string passed to the movie.
		/// </summary>
		public string FlashVarsSerialize()
		{
			string response = "";
			foreach (object value in this.FlashVarCollection)
			{
				if (response.Length > 0)
				{
					response = response + "&";
				}

				// The match is exact and case-sensitive on the full nested type name.
				switch (value.GetType().ToString())
				{
					case "DalveNex.SharePoint.WebParts.FlashVars+TextCell":
					case "DalveNex.SharePoint.WebParts.FlashVars+NumberCell":
					case "DalveNex.SharePoint.WebParts.FlashVars+CheckBoxCell":
						TextCell tc = (TextCell)value;
						// The three cell types share one format: the escaped value is wrapped in
						// data/row/column, URL-encoded, and keyed by the URL-encoded ID.
						response = response + System.Web.HttpUtility.UrlEncode(tc.ID) + "=" + System.Web.HttpUtility.UrlEncode("<data><row><column>" + SecurityElement.Escape(tc.Value) + "</column></row></data>");
						break;
					
					case "DalveNex.SharePoint.WebParts.FlashVars+DateCell":
						DateCell dc = (DateCell)value;
						response = response + dc.FlashVarsSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+ListBox":
						ListBox lb = (ListBox)value;
						response = response + lb.FlashVarsSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+CellConsumer":
						CellConsumer cc = (CellConsumer)value;
						// The value comes from the object passed to SetCellConsumer, but it is
						// keyed by this entry's ID. Nothing is written for this entry until
						// SetCellConsumer has been called.
						if (this._CellConsumer != null) 
							response = response + System.Web.HttpUtility.UrlEncode(cc.ID) + "=" + System.Web.HttpUtility.UrlEncode("<data><row><column>" + SecurityElement.Escape(this._CellConsumer.Value) + "</column></row></data>");
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+RowConnectedAtServer":
						RowConnectedAtServer rc = (RowConnectedAtServer)value;
						if (this._rowConnectedAtServer!= null)
							response = response + rc.FlashVarsSerialize(this._rowConnectedAtServer);
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+TableConnectedAtServer":
						TableConnectedAtServer tca = (TableConnectedAtServer)value;
						if (this._tableConnectedAtServer != null)
							response = response + tca.FlashVarsSerialize(this._tableConnectedAtServer);
						break;

					case "DalveNex.SharePoint.WebParts.flashvars+notsupported":
						NotSupported ns = (NotSupported)value;
						response = response + "&XWP_" + ns.Type + "_" + System.Web.HttpUtility.UrlEncode(ns.Label) + "=" + System.Web.HttpUtility.UrlEncode(ns.Xml);
						break;

					default:
						break;
				}
			}
			return response;

		}

		/// <summary>
		/// Rebuilds the component XML: start_filename, sizex and sizey first, then each entry's
		/// property or port element in collection order.
		/// </summary>
		public string XmlSerialize()
		{
			string response = "<component>";
			response += "<start_filename>" + SecurityElement.Escape(this.swfFileName) + "</start_filename>";
			response += "<sizex>" + this.sizex + "</sizex>";
			response += "<sizey>" + this.sizey + "</sizey>";
			foreach (object value in this.FlashVarCollection)
			{
				switch (value.GetType().ToString()) {
					case "DalveNex.SharePoint.WebParts.FlashVars+TextCell":
					case "DalveNex.SharePoint.WebParts.FlashVars+NumberCell":
					case "DalveNex.SharePoint.WebParts.FlashVars+CheckBoxCell":
						TextCell tc = (TextCell)value;
						response = response + tc.XmlSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+DateCell":
						DateCell dc = (DateCell)value;
						response = response + dc.XmlSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+ListBox":
						ListBox lb = (ListBox)value;
						response = response + lb.XmlSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+CellConsumer":
						CellConsumer cc = (CellConsumer)value;
						if (this._CellConsumer != null)
						{
							// The server-supplied consumer value is copied into the entry before
							// the entry is written.
							cc.Value = this._CellConsumer.Value;
						}
						response = response + cc.XmlSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+CellProvider":
						CellProvider pp = (CellProvider)value;
						response = response + pp.XmlSerialize();
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+TableProvider":
						TableProvider tp = (TableProvider)value;
						// Output ports are written back exactly as they were read.
						response = response + tp.xml;
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+RowProvider":
						RowProvider rp = (RowProvider)value;
						response = response + rp.xml;
						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+RowConnectedAtServer":
						RowConnectedAtServer rc = (RowConnectedAtServer)value;
						response = response + rc.XmlSerialize(this._rowConnectedAtServer);

						break;

					case "DalveNex.SharePoint.WebParts.FlashVars+TableConnectedAtServer":
						TableConnectedAtServer tca = (TableConnectedAtServer)value;
						response = response + tca.XmlSerialize(this._tableConnectedAtServer);
						break;

					default:
						break;
				}
			}
			response += "</component>";
			return response;
		}
		/// <summary>
		/// Parses the component XML and appends its properties, then its ports, to
		/// FlashVarCollection. The collection is not cleared first. An empty string is returned
		/// unchanged without being parsed.
		/// </summary>
		public string XmlDeserialize(string xml)	
		{

			if (xml.Length < 1)
			{
				return xml;
			}

			try
			{
				XmlDocument doc = new XmlDocument();
				// With no XmlResolver, external DTDs and entities are not fetched while the
				// document loads.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				// A missing start_filename, sizex or sizey element causes a
				// NullReferenceException, which is reported through the catch below.
				this.swfFileName = (doc.SelectSingleNode("/component/start_filename")).InnerText;
				this.sizex	= (doc.SelectSingleNode("/component/sizex")).InnerText;
				this.sizey	= (doc.SelectSingleNode("/component/sizey")).InnerText;

				double dx = Convert.ToDouble(sizex);
				double dy = Convert.ToDouble(sizey);
				// The ratio is height over width. For example, sizex 400 and sizey 300 give
				// "0.75". Double division does not throw, so a sizex of 0 gives Infinity, or NaN
				// when both sizes are 0.
				swfAspectRatio = (dy/dx).ToString();

				XmlNodeList nl = doc.SelectNodes("/component/property");
				foreach (XmlNode x in nl)
				{
					XmlNode idNode = x.SelectSingleNode("id");
					XmlNode typeNode = x.SelectSingleNode("type");
					XmlNode titleNode = x.SelectSingleNode("title");
					XmlNode defaultNode = x.SelectSingleNode("default_value");

					// The type text chooses the class to build, and property types not listed here
					// are skipped.
					switch (typeNode.InnerText)
					{
						case "string":
							TextCell tc = new TextCell();
							tc.Label = titleNode.InnerText;
							tc.ID = idNode.InnerText;
							tc.Type = typeNode.InnerText;
							tc.Value = defaultNode.InnerText;

							this.FlashVarCollection.Add(tc);
							break;

						case "number":
							NumberCell nc = new NumberCell();
							nc.Label = titleNode.InnerText;
							nc.ID = idNode.InnerText;
							nc.Type = typeNode.InnerText;
							nc.Value = defaultNode.InnerText;

							this.FlashVarCollection.Add(nc);
							break;

						case "boolean":
							CheckBoxCell cb = new CheckBoxCell();
							cb.Label = titleNode.InnerText;
							cb.ID = idNode.InnerText;
							cb.Type = typeNode.InnerText;
							cb.Value = defaultNode.InnerText;

							this.FlashVarCollection.Add(cb);
							break;

						case "date":
							// default_value holds a day serial, which the DateCell constructor
							// converts to a date.
							DateCell dc = new DateCell(defaultNode.InnerText);

							dc.Label = titleNode.InnerText;
							dc.ID = idNode.InnerText;
							dc.Type = typeNode.InnerText;

							this.FlashVarCollection.Add(dc);
							break;

						case "list":
							// ListBox reads its own id, title, items and selected index from this
							// element.
							ListBox lb = new ListBox(x);

							this.FlashVarCollection.Add(lb);
							break;

						default:
							break;
					}
				}

				// Ports are read only after all properties, so they always follow the properties
				// in the collection, whatever their order in the document.
				nl = doc.SelectNodes("/component/port");
				foreach (XmlNode x in nl)
				{
					XmlNode idNode = x.SelectSingleNode("id");
					XmlNode typeNode = x.SelectSingleNode("type");
					XmlNode titleNode = x.SelectSingleNode("title");
					switch (typeNode.InnerText)
					{
						case "input":
							CellConsumer cc = new CellConsumer();
							cc.ID = idNode.InnerText;
							cc.Label = titleNode.InnerText;

							// Field elements are kept as raw concatenated XML so that XmlSerialize
							// can re-emit them unchanged inside the port.
							XmlNodeList xnl	= x.SelectNodes("field");
							cc.Fields = "";
							foreach(XmlNode xn in xnl)
							{
								cc.Fields = cc.Fields + xn.OuterXml; 
							}

							this.FlashVarCollection.Add(cc);
							this.CellConsumerName = cc.Label;

							break;
						case "output_set":
							TableProvider tp = new TableProvider();
							// The whole port element is kept, so XmlSerialize can re-emit it
							// unchanged.
							tp.xml = x.OuterXml;

							this.FlashVarCollection.Add(tp);	
							this.TableProviderName = titleNode.InnerText;

							break;

						case "input_set":
							TableConnectedAtServer tca = new TableConnectedAtServer();
							tca.ID = idNode.InnerText;
							tca.Label = titleNode.InnerText;

							xnl	= x.SelectNodes("field");
							tca.Fields = "";
							foreach(XmlNode xn in xnl)
							{
								tca.Fields = tca.Fields + xn.OuterXml; 
							}
							this.FlashVarCollection.Add(tca);
							this.TableConnectedAtServerName = tca.Label;
							break;

						case "output":
							CellProvider cp = new CellProvider();
							cp.ID = idNode.InnerText;
							cp.Label = titleNode.InnerText;

							xnl	= x.SelectNodes("field");
							cp.Fields = "";
							foreach(XmlNode xn in xnl)
							{
								cp.Fields = cp.Fields + xn.OuterXml; 
							}

							this.FlashVarCollection.Add(cp);
							this.CellProviderName = cp.Label;
							// Also stored so that GetCellProvider can return it.
							this._CellProvider = cp;
							break;

						case "input_row":
							RowConnectedAtServer rc = new RowConnectedAtServer();
							rc.ID = idNode.InnerText;
							rc.Label = titleNode.InnerText;

							xnl	= x.SelectNodes("field");
							rc.Fields = "";
							foreach(XmlNode xn in xnl)
							{
								rc.Fields = rc.Fields + xn.OuterXml; 
							}
							this.FlashVarCollection.Add(rc);
							this.RowConnectedAtServerName = rc.Label;
							break;

						case "output_row":
							RowProvider rp = new RowProvider();
							rp.xml = x.OuterXml;

							this.FlashVarCollection.Add(rp);	
							this.RowProviderName = titleNode.InnerText;
							break;
					}
				}
			}
			catch (Exception fverr)
			{
				throw new Exception("Could not deserialize, FlashVars possibly formatted incorrectly: " + fverr.Message, fverr);
			}
			// The input string is returned as given.
			return xml;
		}
		/// <summary>
		/// Drops the first character, splits the rest on '_', and builds an opening flashvar tag
		/// from the first two parts. For example, "xstring_Name" gives &lt;flashvar type="string"
		/// label="Name"&gt;. With no '_' present, FlashVarsSplit[1] throws
		/// IndexOutOfRangeException.
		/// </summary>
		private string GetNodeDeclarationBegin(string NodeUnformatted)
		{
			string[] FlashVarsSplit;
			string retVal;
			string t = NodeUnformatted.Substring(1);
			FlashVarsSplit = t.Split('_');
			retVal = "<flashvar type=\"" + FlashVarsSplit[0] + "\" label=\"" + FlashVarsSplit[1] + "\">";
			return retVal;
		}	
	
		/// <summary>
		/// Returns the closing tag that pairs with GetNodeDeclarationBegin.
		/// </summary>
		private string GetNodeDeclarationEnd(string NodeUnformatted)
		{
			string retVal = "</flashvar>";
			return retVal;
		}
		#endregion
	}
}
