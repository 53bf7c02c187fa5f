using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;


namespace DalveNex.SharePoint.WebParts
{
	[DefaultProperty("XwpLocation"), ToolboxData("<{0}:Container runat=server></{0}:Container>"), XmlRoot(Namespace="DalveNex.SharePoint.WebParts")]
	public class Container : Microsoft.SharePoint.WebPartPages.WebPart, IListConsumer, IRowConsumer
	{
		private string swfGuid = "";
		private double swfAspectRatio;
		private string xlfParams = "";
		private string xmlParams = "";
		private string swfSrcPath = "";
		private string _tableConnectedAtServerName = "";
		private string _rowConnectedAtServerName = "";
		public string _cellConsumerName = "";
		private string _cellProviderName = "";
		private string _tableProviderName = "";
		private string _rowProviderName = "";
		private string _cellProviderClientCode = "";
		private string _cellProviderIsConnected = "";
		private string _errorText ="";
		private string _cellName = "";
		private bool _runAtClient;
		private string _connectedSWFID = "";
		private int _cellConsumerCount= 0;
		private int _cellProviderCount = 0;
		private int _rowConnectedCount =0;
		private int _listConnectedCount = 0;

		public bool _connectedOverCellConsumer = false;
		public bool _connectedOverCellProvider = false;
		public bool _connectedOverListProvider = false;
		public bool _connectedOverRowProvider = false;
		private bool _connectedOverRowConsumer = false;
		private bool _connectedOverListConsumer = false;
		private bool _connected = false;

		private string _selectionStatus = String.Empty;

		private string[] _rowFieldDisplayNames;

		internal CellConsumerInterface CellConsumerInterface = new CellConsumerInterface();
		internal CellProviderInterface CellProviderInterface = new CellProviderInterface();
		internal RowProviderInterface RowProviderInterface = new RowProviderInterface();
		internal TableProviderInterface TableProviderInterface = new TableProviderInterface();

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("Xcelsius Parameters"), FriendlyName("Xcelsius Parameters")]
		public string XlfParams
		{
			get
			{
				return xlfParams;
			}
			set
			{
				xlfParams = value;
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("Xcelsius Parameters"), FriendlyName("Xcelsius Parameters")]
		public string XmlParams
		{
			get
			{
				return xmlParams;
			}
			set
			{
				xmlParams = value;
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("TableConnectedAtServerName"), FriendlyName("TableConnectedAtServerName")] 
		public string TableConnectedAtServerName
		{
			get
			{
				return _tableConnectedAtServerName;
			}
			set
			{
				_tableConnectedAtServerName = value;
			}
		}
		[System.ComponentModel.Browsable(false), Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("CellConsumerName"), FriendlyName("CellConsumerName")] public string CellConsumerName
		{
			get
			{
				return _cellConsumerName;
			}
			set
			{
				_cellConsumerName = value;
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("RowProviderName"), FriendlyName("RowProviderName")]
		public string RowProviderName
		{
			get
			{
				return _rowProviderName;
			}
			set
			{
				_rowProviderName = value;
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("TableProviderName"), FriendlyName("TableProviderName")]
		public string TableProviderName
		{
			get
			{
				return _tableProviderName;
			}
			set
			{
				_tableProviderName =value;
			}
		}

		[System.ComponentModel.Browsable(false), Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("CellProviderName"), FriendlyName("CellProviderName")]
		public string CellProviderName
		{
			get
			{
				return _cellProviderName;
			}
			set
			{
				_cellProviderName = value;
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("RowConnectedAtServerName"), FriendlyName("RowConnectedAtServerName")]
		public string RowConnectedAtServerName
		{
			get
			{
				return _rowConnectedAtServerName;
			}
			set
			{
				_rowConnectedAtServerName = value;
			}
		}
		
		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("Xcelsius Parameters"), FriendlyName("Xcelsius Parameters")]
		public string SwfSrcPath
		{
			get
			{
				return swfSrcPath;
			}
			set
			{
				swfSrcPath = value;
			}
		}

		[System.ComponentModel.Browsable(false), Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("Aspect Ratio"), FriendlyName("Aspect Ratio")]
		public string AspectRatio
		{
			get
			{
				return swfAspectRatio.ToString();
			}
			set
			{
				swfAspectRatio = Convert.ToDouble(value);
			}
		}

		[System.ComponentModel.Browsable(false),Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Personal), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("SwfGuid"), FriendlyName("SwfGuid")]
		public string  SwfGuid
		{
			get
			{
				return swfGuid;
			}
			set
			{
				swfGuid = value;
			}
		}

		[System.ComponentModel.Browsable(false), Microsoft.SharePoint.WebPartPages.WebPartStorage(Microsoft.SharePoint.WebPartPages.Storage.Shared), Category("Xcelsius"), DefaultValue(""), DescriptionAttribute("CellProviderIsConnected"), FriendlyName("CellProviderIsConnected")]
		public string  CellProviderIsConnected
		{
			get
			{
				return _cellProviderIsConnected;
			}
			set
			{
				_cellProviderIsConnected = value;
			}
		}

		public override void EnsureInterfaces()
		{
			try
			{
				if (_tableProviderName.Length > 0)
				{
					// The interface IDs here carry the "<Kind>_SWF_" prefix that
					// PartCommunicationConnect matches. The part's ID sits between "SWF_" and
					// "_WPQ_" so the other side can recover the object name.
					string InterfaceID = "ListProvider_SWF_" + this.ID + "_WPQ_";
					RegisterInterface(InterfaceID, "IListProvider", 1, ConnectionRunAt.Server, this.TableProviderInterface, "TableProviderInterface_WPQ_", _tableProviderName + ": send list to", "Passes value into Xcelsius Table", true);
				}
				if (_rowProviderName.Length > 0)
				{
					string InterfaceID = "RowProvider_SWF_" + this.ID + "_WPQ_";
					RegisterInterface(InterfaceID, "IRowProvider", 1, ConnectionRunAt.Server, this.RowProviderInterface, "RowProviderInterface_WPQ_", _rowProviderName + ": send list to", "Passes value into Xcelsius Table", true);
				}
				if (_cellConsumerName.Length > 0)
				{
					string InterfaceID = "CellConsumer_SWF_" + this.ID + "_WPQ_";
					RegisterInterface(InterfaceID, "ICellConsumer", 1, ConnectionRunAt.ServerAndClient, this.CellConsumerInterface, "CellConsumerInterface_WPQ_", _cellConsumerName + ": get value from", "Passes value into Xcelsius cell", true);
					// If both cell names are set, the provider block below runs last, so _cellName
					// ends up as the provider name.
					_cellName = CellConsumerName;
				}
				if (_cellProviderName.Length > 0)
				{
					string InterfaceID = "CellProvider_SWF_" + this.ID + "_WPQ_";
					RegisterInterface(InterfaceID, "ICellProvider", 1, ConnectionRunAt.Server, this.CellProviderInterface, "CellProviderInterface_WPQ_", CellProviderName, "Passes value - client or server", true);
					_cellName = CellProviderName;
				}

				if (_rowConnectedAtServerName.Length > 0)
				{
					string InterfaceID = "RowConsumer_SWF_" + this.ID + "_WPQ_";
					// A max count of -1 lets this part accept more than one row connection, unlike
					// the provider interfaces, which allow 1.
					RegisterInterface(InterfaceID, "IRowConsumer", -1, ConnectionRunAt.ServerAndClient, this, "RowConsumerInterface_WPQ_", "Consume Row From", "Consumes a single row from another Web Part.", true);
				}
				if (_tableConnectedAtServerName.Length > 0)
				{
					string InterfaceID = "ListConsumer_SWF_" + this.ID + "_WPQ_";
					RegisterInterface(InterfaceID, "IListConsumer", -1, ConnectionRunAt.ServerAndClient, this, "ListConsumerInterface_WPQ_", "Consume List From", "Passes list data into this mapped range", true);
				}
			}
			catch(Exception ex)
			{
				HandleException(ex);
			}
		}

		public override Microsoft.SharePoint.WebPartPages.Communication.ConnectionRunAt CanRunAt()
		{
			return (ConnectionRunAt.ServerAndClient);
		}

		/* Unforunately, when more than one connection occurs, this code gets called for each one */
		public override void PartCommunicationConnect(System.String interfaceName, Microsoft.SharePoint.WebPartPages.WebPart connectedPart, System.String connectedInterfaceName, ConnectionRunAt runAt)
		{
			// Each SWF interface ID registered in EnsureInterfaces has the form
			// "<Kind>_SWF_<ID>_WPQ_", so these prefix tests must stay in step with those names.
			if (interfaceName.StartsWith("CellProvider_SWF"))
			{
				// This keeps everything from "SWF_" on and then drops "_WPQ_". For example,
				// "CellConsumer_SWF_g1_WPQ_" gives "SWF_g1", which is the other part's object
				// name. A connected interface name without "SWF_" (a part of another kind) leaves
				// the object name as it was.
				if (connectedInterfaceName.IndexOf("SWF_") > -1) _connectedSWFID = connectedInterfaceName.Substring(connectedInterfaceName.IndexOf("SWF_"));
				_connectedSWFID=_connectedSWFID.Replace("_WPQ_","");
				_connectedOverCellProvider = true;
			}
			else if (interfaceName.StartsWith("RowProvider_SWF"))
			{
				if (connectedInterfaceName.IndexOf("SWF_") > -1) _connectedSWFID = connectedInterfaceName.Substring(connectedInterfaceName.IndexOf("SWF_"));
				_connectedSWFID=_connectedSWFID.Replace("_WPQ_","");
				_connectedOverRowProvider = true;
			}
			else if (interfaceName.StartsWith("ListProvider_SWF"))
			{
				if (connectedInterfaceName.IndexOf("SWF_") > -1) _connectedSWFID = connectedInterfaceName.Substring(connectedInterfaceName.IndexOf("SWF_"));
				_connectedSWFID=_connectedSWFID.Replace("_WPQ_","");
				_connectedOverListProvider = true;
			}
			else if (interfaceName.StartsWith("CellConsumer_SWF"))
			{
				if (connectedInterfaceName.IndexOf("SWF_") > -1) _connectedSWFID = connectedInterfaceName.Substring(connectedInterfaceName.IndexOf("SWF_"));
				_connectedSWFID=_connectedSWFID.Replace("_WPQ_","");
				_connectedOverCellConsumer = true;
			}
			else if (interfaceName.StartsWith("RowConsumer_SWF"))
			{
				_connectedOverRowConsumer = true;
			}
			else if (interfaceName.StartsWith("ListConsumer_SWF"))
			{
				_connectedOverListConsumer = true;
			}

			// Client-run connections stop here, so the counters below only count server-side
			// connections. The flags set above stay set either way.
			if (runAt == ConnectionRunAt.Client)
			{
				_runAtClient = true;
				return;
			}
			if (interfaceName == "CellConsumerInterface_WPQ_")
			{
				_cellConsumerCount++;
				_connectedOverCellConsumer = true;
			}
			if (interfaceName == "CellProviderInterface_WPQ_")
			{
				_cellProviderCount++;
				_connectedOverCellProvider = true;
			}
			if (interfaceName == "RowConsumerInterface_WPQ_")
			{
				_rowConnectedCount++;
				_connectedOverRowConsumer = true;
			}
			if (interfaceName == "ListConsumerInterface_WPQ_")
			{
				_listConnectedCount++;
				_connectedOverListConsumer = true;
			}
		}

		/* This does NOT run at client for web part connections. It runs on the server 
		 * before any other page rendering */
		public override void PartCommunicationInit() 
		{	
			//this is the earliest place we can create child controls if we need 
			//to get at any connection parameter data
			this.EnsureChildControls();

			//when SWF acts like CellProvider over cell consumer connection, send data from WP to SWF so it gets displayed in spreadsheet after rendering
			if (_connectedOverCellConsumer == true)
			{
				// This defines CellProviderPush, which sets the "XWP_CellConsumer_<name>" variable
				// on this part's SWF object. It then calls TCallLabel on the FlashVars label so
				// the movie picks up the new value.
				string cellScript = "\n<SCRIPT LANGUAGE='JavaScript'>\n<!-- \nfunction CellProviderPush(value)\n{" + "\n\t\tdocument.SWF_" + this.ID + ".SetVariable(\"" + ScriptStringEncode("XWP_CellConsumer_" + CellConsumerName) + "\"" + ",value);\n\t\tdocument.SWF_" + this.ID + ".TCallLabel(\"/\",\"FlashVars\");\n}\n//-->\n</SCRIPT>\n" ;
				this.CellConsumerInterface.FireCellConsumerInit( CellConsumerName,cellScript);
			}

			//when SWF acts like CellConsumer over cell provider connection, send server cell value to SWF for rendering
			if (_connectedOverCellProvider == true)
			{
				this.CellProviderInterface.FireCellProviderInit(CellProviderName,CellProviderName);
				// This is set here during init. RenderWebPart sets it again from
				// _connectedOverCellProvider before anything is written.
				this.CellProviderIsConnected="true";
			}
		}

		public override void PartCommunicationMain()
		{
			if (_connectedOverCellConsumer==true)
			{
				FlashVars vars = new FlashVars();
				// The FlashVars state is rebuilt from the stored XML, the cell is updated, and
				// then both forms are saved again. XlfParams feeds the OBJECT/EMBED tags, and
				// XmlParams keeps the structured copy for the next round.
				vars.XmlDeserialize(XmlParams);
				FlashVars.CellConsumer cellConsumer = new FlashVars.CellConsumer();
				cellConsumer.Label = CellConsumerName;
				cellConsumer.Value = CellConsumerInterface.CellValue;
				vars.SetCellConsumer(cellConsumer);

				this.XlfParams = vars.FlashVarsSerialize();
				this.XmlParams = vars.XmlSerialize();
			}
		}

		public override Microsoft.SharePoint.WebPartPages.Communication.InitEventArgs GetInitEventArgs(System.String interfaceName)
		{  
			// Child controls must exist before the connection framework reads the field names
			// below.
			this.EnsureChildControls();  //call our rendering code first so we have access to public props.

			if (interfaceName.StartsWith("CellConsumer_SWF"))
			{
				CellConsumerInitEventArgs initEventArgs = new CellConsumerInitEventArgs();
				initEventArgs.FieldName = CellConsumerName;
				initEventArgs.FieldDisplayName = CellConsumerName;
				return(initEventArgs);
			}

			if (interfaceName.StartsWith("CellProvider_SWF"))
			{
				CellProviderInitEventArgs initEventArgs = new CellProviderInitEventArgs();
				initEventArgs.FieldName = CellProviderName;
				initEventArgs.FieldDisplayName = CellProviderName;
				return(initEventArgs);
			}
			// Any other interface name gets no init arguments.
			return (null);
		}

		private string RenderFlashObject()
		{
			string flash;
			// The FlashVars text and the source path go into HTML attribute values, so they are
			// attribute-encoded first.
			string MyVars = HttpUtility.HtmlAttributeEncode(XlfParams);
			try
			{
				string srcPath = HttpUtility.HtmlAttributeEncode(SwfSrcPath);
				// With no source path, a setup hint is shown instead of an empty player.
				if (SwfSrcPath.Length == 0)
					flash = "Use the web part designer to configure your Xcelsius component.";
				else
					flash = "<OBJECT classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\"\ncodebase=\"http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,40,0\"\nWIDTH=\"" + Width + "\"\nHEIGHT=\"" + Height + "\"\nID=\"SWF_" + this.ID + "\"><PARAM NAME=FlashVars VALUE=\"" + MyVars + "\">\n<PARAM NAME=movie VALUE=\"" + srcPath + "\"> \n<PARAM NAME=quality VALUE=high><PARAM NAME=bgcolor VALUE=#FFFFFF><EMBED src=\"" + srcPath + 
					"\" quality=high bgcolor=#FFFFFF WIDTH=\"" + Width + "\" HEIGHT=\"" + Height + "\" \nname=\"SWF_" + this.ID + "\"\nswliveconnect=true\nFlashVars=\"" + MyVars + "\"\nNAME=\"myMovieName\" ALIGN=\"\" TYPE=\"application/x-shockwave-flash\" \nPLUGINSPAGE=\"http://www.macromedia.com/go/getflashplayer\">\n</EMBED>\n</OBJECT>\n";
			}
			catch(Exception ex)
			{
				flash = HttpUtility.HtmlEncode(ex.Message);
			}

			return flash;
		}

		protected override void OnLoad(EventArgs e)
		{
		   base.OnLoad(e);
		}

        public override ToolPart[] GetToolParts()
		{
            ToolPart[] toolparts = new ToolPart[3];
			WebPartToolPart wptp = new WebPartToolPart();
			CustomPropertyToolPart custom = new CustomPropertyToolPart();
			toolparts[0] = wptp;
			wptp.Hide(WebPartToolPart.Properties.Title);
			wptp.Hide(WebPartToolPart.Properties.Apply);
			toolparts[1] = custom;
			toolparts[2] = new Tool();
			// An empty width falls back to 300px, so the height calculation always has a number to
			// work with.
			if (Width == "")
			{
				Width = "300px" ;
			}			
			string multiplier = Width.Replace("px","");
			// The height is derived from the width and the stored ratio. For example, Width
			// "300px" with ratio 0.75 gives 225, so Height is "225px". Only a width in plain
			// pixels sets it; a width in other units, such as "50%", leaves Height as it is.
			int pixels;
			if (Int32.TryParse(multiplier, out pixels))
			{
				int returnHeight = Convert.ToInt32(Math.Round((pixels * swfAspectRatio)));
				Height= returnHeight.ToString() + "px";
			}

			return toolparts;
		}


		private void ReplaceFlashVarValue(string FlashVarName, string FlashVarValue)
		{
			string fvString = xlfParams;
			int idxFlashVarName =  fvString.IndexOf(FlashVarName);
			int idxComma = fvString.IndexOf(",",idxFlashVarName);
			int idxAmpersand = fvString.IndexOf(",",idxComma + 1);
			if (idxAmpersand < 0)
			{
				idxAmpersand = fvString.IndexOf("&",idxComma + 1);
				if (idxAmpersand < 0) idxAmpersand  = fvString.Length - 1;
			}
			fvString = fvString.Substring(0,idxComma+1) + FlashVarValue + fvString.Substring(idxAmpersand);
			xlfParams = fvString;

		}

		public override void AfterDeserialize()
		{
			base.AfterDeserialize ();
		}

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            GetToolParts();
        }

        protected override void RenderWebPart(HtmlTextWriter output)
        {
			// always set CPIC to true when we connect to cell Consumers.  this causes the generated flash code
			// to register an FSCommand handler for setting cell provider values.
			if ( this._connectedOverCellProvider )
			{
				this.CellProviderIsConnected = "true";
			}
			else
			{
				this.CellProviderIsConnected = "false";
			}

			// Setting SaveProperties asks the framework to persist the CellProviderIsConnected
			// value written just above.
			this.SaveProperties = true;

			try
			{
				//if an error occurred during init, we can't even render the control properly so just dump out the error text
				if (_errorText.Length > 0)
				{
                    output.Write(HttpUtility.HtmlEncode(_errorText));
					return;
				}

				//if connected over cell provider, RowProvider, or List provider, write out FSCommand handler to SWF
				//this block handles the flow of data from SWF to WP via FSCommand. The final leg of the trip is via the xxxProviderInterface variables
				if ( _connectedOverCellProvider == true || _connectedOverRowProvider == true || _connectedOverListProvider == true)
				{
					string objectName = "SWF_" + this.ID; 
					string fscmd = "\n<SCRIPT LANGUAGE=\"VBScript\">\n<!--\nSub " + objectName + "_FSCommand(ByVal command, ByVal args)\n"; 
					fscmd = fscmd + "call " + objectName + "_DoFSCommand(command, args)\nend sub\n// -->\n</SCRIPT>\n" +
						"<SCRIPT LANGUAGE='JavaScript'>\nfunction " + objectName + "_DoFSCommand(command, args)\n{\n" +
						"if (command == \"SetVar\") {\n" + //NOTE: This is only valid with SetVar result as XCelsius hijacks other flash commands (for passing
						//connections to web services over independent SWF object interface, etc.)
						"var temp = args.substring(args.indexOf('=')+1);\n" +
						_connectedSWFID + "_Push(temp);\n" +
						"}\n}\n</SCRIPT>\n";
					output.Write(fscmd);
				}

				//if connected over tableConsumer, rowconsumer, or cellconsumer, write out code to provide data access to XCelsius
				//this block handles the flow of data from WP to SWF
				if ( _connectedOverCellConsumer == true || _connectedOverRowConsumer == true || _connectedOverListConsumer == true)
				{
					string objectName = "SWF_" + this.ID;
					string connectionName = "";
					
					// Only one connection name is used, picked in this order: cell, then row, then
					// list. The Push function therefore feeds a single Flash variable even when
					// several consumer connections exist.
					if ( _connectedOverCellConsumer == true)
					{
						connectionName = _cellConsumerName;
					}
					else if ( _connectedOverRowConsumer == true)
					{
						connectionName = _rowConnectedAtServerName;
					}
					else if ( _connectedOverListConsumer == true)
					{
						connectionName = _tableConnectedAtServerName;
					}

					string sendDataToFlash = "\n<SCRIPT LANGUAGE='JavaScript'>\n" +
						"function " + objectName + "_Push(args)\n{\n" +
						"document." + objectName + ".SetVariable(\"" + ScriptStringEncode(connectionName) + "\",args);\n"+
						"document." + objectName + ".TCallLabel(\"/\",\"FlashVars\");\n" +
						"}\n</SCRIPT>\n";
					output.Write(sendDataToFlash);
				}

				output.Write(RenderFlashObject());
            }
                        
			catch (Exception ex)
			{ 
				// Render failures are written into the page as the encoded message instead of being
				// thrown.
				output.Write(HttpUtility.HtmlEncode(ex.Message));
			}
		}		

		public void ListReady(object sender, ListReadyEventArgs listReadyEventArgs)
		{		
			//use this area to get data, pass it into the swf and call new code to render HTML data
			this.EnsureChildControls();
			
			// A null list leaves the stored parameters unchanged.
			if (listReadyEventArgs.List != null)
			{
				FlashVars vars = new FlashVars();
				vars.XmlDeserialize(XmlParams);
				vars.SetTableConnectedAtServer(listReadyEventArgs.List);

				this.XlfParams = vars.FlashVarsSerialize();
				this.XmlParams = vars.XmlSerialize();

				// This marks the data as ready to pass to the client.
				_runAtClient = true;
			}
		}
		
		public void ListProviderInit(object sender, ListProviderInitEventArgs listProviderInitEventArgs)
		{		
			//nothing to do here. This never gets called because we pass connection data down to flash without ever
			//getting the data at the server.
		}
 
  
		public void PartialListReady(object sender, PartialListReadyEventArgs partialListReadyEventArgs)
		{		
			//this is supposed to get called if we use a filter IListConsumer connection interface
			//If we do use this interface, we can only set one property in each flash object at a time
			//and we would need to call the flash object's SetVariable() and TCallLabel() methods..
			//Simpler to go the Interface connection route.
		}
		
		public void RowProviderInit(object sender, RowProviderInitEventArgs rowProviderInitEventArgs)
		{	
			// These are the column display names for the connected row source. They are kept as a
			// reference, not copied.
			this._rowFieldDisplayNames = rowProviderInitEventArgs.FieldDisplayList;	//pointer to all column names in DataSource
		}

		public void RowReady(object sender, RowReadyEventArgs rowReadyEventArgs)
		{		
			//use this area to get data, pass it into the swf and call new code to render HTML data
			if (rowReadyEventArgs.Rows != null && rowReadyEventArgs.Rows[0] != null)			//since this is a single row - rowReadyEventArgs.Rows an array of 1 member
			{
				FlashVars vars = new FlashVars();
				vars.XmlDeserialize(XmlParams);

				vars.SetRowConnectedAtServer(rowReadyEventArgs.Rows[0]);
				this.XlfParams = vars.FlashVarsSerialize();
				this.XmlParams = vars.XmlSerialize();
			}

			this._selectionStatus = rowReadyEventArgs.SelectionStatus;
		}
		private void HandleException(Exception ex)
		{
			_errorText = ex.Message;
		}

		/// <summary>
		/// Escapes a value so it can sit inside a single- or double-quoted JavaScript string
		/// literal within an inline SCRIPT block. A null value gives an empty string. Backslash and
		/// both quote kinds are escaped so the literal can't be closed early. '&lt;', '&gt;' and
		/// '&amp;' become \x escapes so a "&lt;/SCRIPT&gt;" sequence can't end the block. For
		/// example, a&lt;/b&gt; becomes a\x3C/b\x3E.
		/// </summary>
		private static string ScriptStringEncode(string value)
		{
			if (value == null) return "";
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\'': sb.Append("\\'"); break;
					case '<': sb.Append("\\x3C"); break;
					case '>': sb.Append("\\x3E"); break;
					case '&': sb.Append("\\x26"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					default:
						if (c < 0x20 || c == '\u2028' || c == '\u2029')
							sb.Append("\\u" + ((int)c).ToString("X4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}
	}
}
