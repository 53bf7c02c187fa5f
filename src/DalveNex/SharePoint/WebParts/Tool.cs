using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;

namespace DalveNex.SharePoint.WebParts
{
	/// <summary>
	/// Tool pane part that edits a Container web part: picks the .swf source, sets width and builds
	/// extra setting fields from the XML parameters stored on the part.
	/// </summary>
	public class Tool : Microsoft.SharePoint.WebPartPages.ToolPart
	{
	
		public Tool()
		{
			Title = "Configure Xcelsius Component";
			Init += new EventHandler( Tool_Init );
		}

		private void Tool_Init( object sender, EventArgs e )
		{
			// Built from UniqueID so the name stays distinct when several tool parts share one
			// page.
			this.inputname = this.UniqueID + "message";//ID of input
		}



		string inputname;


		private void GetFlashVarValues()
		{	        
			FlashVars fv = new FlashVars();
			Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			fv.XmlDeserialize(wp.XmlParams);
			// With no setting fields, the stored parameters are left exactly as they were.
			if(fv.FlashVarCollection.Count > 0)
			{
				// Posted values are read back from the generated controls before both serialized
				// forms are rewritten, so the two stay consistent.
				fv.ReadControls(this.Controls);

				wp.XlfParams = fv.FlashVarsSerialize();
				wp.XmlParams = fv.XmlSerialize();
			}
		}

		public string FlashObjectGuid = "";
		protected System.Web.UI.WebControls.TextBox txtWidth;
		protected System.Web.UI.WebControls.TextBox txtUrl;
		protected System.Web.UI.HtmlControls.HtmlInputFile htmFile;
		protected System.Web.UI.WebControls.Label lblCurrentFile;
		protected System.Web.UI.WebControls.DropDownList selectedSwfDropDown;
		private string errorMessage="";

		protected override void CreateChildControls() 
		{
			Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			try
			{
				Label label;
				Panel panel;
				Panel ruler;

				ruler = new Panel();
				ruler.Attributes.Add("class","UserDottedLine");


				//------------SWF
				//==============================================

				//Label
				label = new Label();
				label.Text = "Xcelsius Visualization Source:";
				this.Controls.Add(label);

				txtUrl = new TextBox();
				txtUrl.Text = wp.SwfSrcPath;

				this.Controls.Add(txtUrl);

				//------------Width
				//==============================================
				panel = new Panel();

				this.Controls.Add(ruler);

				//Label
				label = new Label();
				label.Text = "Width";
				this.Controls.Add(label);

				panel = new Panel();

				this.Controls.Add(panel);
				//Control

				txtWidth = new TextBox();
				// Client-side check only: a non-numeric, non-empty value raises an alert and keeps
				// focus, but the server still accepts whatever text arrives.
				txtWidth.Attributes.Add("onblur", "if((parseFloat(this.value,10)!=(this.value*1)) & (this.value !=\"\")) {alert('Please Enter a Numberic Value'); this.focus();}");
				txtWidth.Attributes.Add("size", "4");
				txtWidth.Attributes.Add("class","UserInput");
				txtWidth.Attributes.Add("style","margin:5px;");
				// The part stores width with a "px" suffix; it is stripped for editing, so "400px"
				// shows as "400".
				txtWidth.Text = wp.Width.Replace("px","");

				this.Controls.Add(txtWidth);

				label = new Label();
				label.Text = "(px)";
				this.Controls.Add(label);

				//ruler
				ruler = new Panel();
				ruler.Attributes.Add("class","UserDottedLine");

				this.Controls.Add(ruler);


				//include flashvar controls
				CreateFlashVarToolPartControls();

			} 
			catch (Exception ex ) {
				HandleException(ex);
			}

		}

		private bool _flashVarParamsCreated = false;
		protected void CreateFlashVarToolPartControls()
		{
			//Get FlashVars from XML Params
			FlashVars fv = new FlashVars();
			Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			fv.XmlDeserialize(wp.XmlParams);

			//load the flashvar controls
			ArrayList ctls = fv.GenerateControls();
			foreach(WebControl ctl in ctls)
			{
				this.Controls.Add(ctl);

			}

			// Connection names come from the file metadata and are copied onto the part each time
			// these controls are built.
			wp.TableConnectedAtServerName = fv.TableConnectedAtServerName;
			wp.RowConnectedAtServerName = fv.RowConnectedAtServerName;

			wp.CellConsumerName = fv.CellConsumerName;
			wp.CellProviderName = fv.CellProviderName;
			
			wp.TableProviderName = fv.TableProviderName;
			wp.RowProviderName = fv.RowProviderName;
			// Marks the controls as built so RenderToolPart does not add them a second time.
			this._flashVarParamsCreated = true;
		}

		public override void ApplyChanges() 
		{
			Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			try
			{
				GetFlashVarValues();
				// Stored as typed, without the "px" suffix.
				wp.Width = txtWidth.Text;


				//I couldn't find a way to refresh the
				//web part after updating the embedded object
				//specifying a new src= attribute.  The web
				//part often keeped using the old .swf file
				//in the browser even though a separate browser
				//hitting the URL of the webpart sucessfully uses
				//the new file.   This is likley because:
				//- the object tag sent when an obejct is changed
				//  is different so a new http request is fired
				//- the user explicitly refreshes the page.
				//  Therefore to "force" the flash file to reload
				//I ask the webpart to dispose and re-load itself,
				//of course (maybe why it wasn't easily dynamically
				//updated in the first place).
				//This forces things to reload, but needs to be
				//turned off if there are any bugs in particular
				//cases or flashvar values are being lost.

				wp.Dispose();

				// The file's metadata is reloaded only when the source path actually changes.
				if(wp.SwfSrcPath != txtUrl.Text)
				{
					SwfMetadataReader swfObj = new SwfMetadataReader();
					if (swfObj.Open(Context, txtUrl.Text))
					{
						//don't allow changing .swf if web part is connected
						if(wp.CellProviderIsConnected == "true")
						{
							// Thrown before Connections is cleared, so a refused switch keeps them.
							throw new Exception("You must first remove any web part connections before switching visualizations.");
						}

						if(wp.Connections != "")
						{
							wp.Connections = "";
						}

						FlashVars fv = new FlashVars();
						// Null metadata is treated as empty so the length check and the assignment
						// to XmlParams both receive a string.
						if(swfObj.metadata == null){swfObj.metadata = "";}
						if(swfObj.metadata.Length > 0)
						{
							fv.XmlDeserialize(swfObj.metadata);
						}

						//clear previous settings
						wp.XlfParams = "";

						//Save ALL the FlashVars to the web part's XML configuration
						wp.XmlParams = swfObj.metadata;

						wp.SwfSrcPath = txtUrl.Text;
						wp.AspectRatio = swfObj.aspectratio;
						wp.SwfGuid = "SWFGUID";

						//make visible controls for new SWf
						//and hide those for old one
						this.Controls.Clear();
						CreateChildControls();
					
						wp.Title = txtUrl.Text;
					}
				}
			} 
			catch (Exception ex ) {
				HandleException(ex);
			}

		}

		public override void SyncChanges() 
		{ 
		}
		
		public override void CancelChanges() 
		{ 
		}

		protected override void OnPreRender(EventArgs e)
		{
			try
			{
				Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			} 
			catch (Exception ex ) {
				HandleException(ex);
			}
		}

		private void RenderFlashVarControls(HtmlTextWriter output)
		{
			//Get FlashVars from DB
			FlashVars fv = new FlashVars();
			Container wp = (Container)this.ParentToolPane.SelectedWebPart;
			fv.XmlDeserialize(wp.XmlParams);

			//load the flashvar controls
			ArrayList ctls = fv.GenerateControls();
			foreach(WebControl ctl in ctls)
			{
				this.Controls.Add(ctl);	

				//manual renering as this control collection is added
				//after the tool part OnLoad event; rendering as children later
				//will throw an error as the controls CreateChildControls is called
				output.Write(HttpUtility.HtmlEncode(ctl.Attributes["Label"]));
				output.Write("<br>");
				ctl.RenderControl(output);
			}
		}


		protected override void RenderToolPart(HtmlTextWriter output) 
		{ 
			try{
				//Add the content tags of the tool part
				output.Write("<div class=\"UserSectionHead\">\n");

				//Synchronize;
				if(!this._flashVarParamsCreated)
				{
					CreateFlashVarToolPartControls();
				}							

				this.RenderChildren( output );

				//Close the content tags for the tool part
				output.Write("</div>");
				output.Write("<font color=\"blue\"><b>");
				// Encoded because messages may carry text from user input or file metadata.
				output.Write(HttpUtility.HtmlEncode(errorMessage));
				output.Write("</b></font>");
			} catch (Exception ex ) {
				HandleException(ex);
				if (ParentToolPane.ErrorText.Length > 0) {
					output.Write(ParentToolPane.ErrorText);
				}
			}
		}

		/// <summary>
		/// Messages add up across calls, one per line, as "source-message".
		/// </summary>
		private void HandleException(Exception ex){
			this.errorMessage += ex.Source + "-" + ex.Message + "\n";
		}

	}
}
