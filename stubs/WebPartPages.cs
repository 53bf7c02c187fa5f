// Stand-in for SharePoint (the host, which can't be had here): the web part and tool pane
// classes of Microsoft.SharePoint.WebPartPages that src/ calls, and no more.
using System;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage
	{
		None,
		Personal,
		Shared
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
			this.Storage = storage;
		}

		public Storage Storage { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name)
		{
			this.Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// One call of WebPart.RegisterInterface, kept so that the host can connect parts.
	/// </summary>
	public class InterfaceRegistration
	{
		public string InterfaceName;
		public string InterfaceType;
		public int MaxConnections;
		public ConnectionRunAt RunAtOptions;
		public object InterfaceObject;
		public string InterfaceClientReference;
		public string MenuLabel;
		public string Description;
		public bool AllowCrossPageConnection;
	}

	public class WebPart : Control
	{
		public readonly List<InterfaceRegistration> RegisteredInterfaces = new List<InterfaceRegistration>();

		public string Width { get; set; } = "";

		public string Height { get; set; } = "";

		public string Title { get; set; } = "";

		public string Connections { get; set; } = "";

		public bool SaveProperties { get; set; }

		public virtual void EnsureInterfaces()
		{
		}

		public virtual ConnectionRunAt CanRunAt()
		{
			return ConnectionRunAt.Server;
		}

		public virtual void PartCommunicationConnect(string interfaceName, WebPart connectedPart, string connectedInterfaceName, ConnectionRunAt runAt)
		{
		}

		public virtual void PartCommunicationInit()
		{
		}

		public virtual void PartCommunicationMain()
		{
		}

		public virtual InitEventArgs GetInitEventArgs(string interfaceName)
		{
			return null;
		}

		public virtual ToolPart[] GetToolParts()
		{
			return new ToolPart[0];
		}

		public virtual void AfterDeserialize()
		{
		}

		/// <summary>
		/// Records the interface for the host. A name that this part has registered already is
		/// refused, as the host refuses it.
		/// </summary>
		protected void RegisterInterface(string interfaceName, string interfaceType, int maxConnections, ConnectionRunAt runAtOptions, object interfaceObject, string interfaceClientReference, string menuLabel, string description, bool allowCrossPageConnection)
		{
			if (this.RegisteredInterfaces.Exists(r => r.InterfaceName == interfaceName))
			{
				throw new ArgumentException("The interface " + interfaceName + " is registered already.");
			}
			this.RegisteredInterfaces.Add(new InterfaceRegistration
			{
				InterfaceName = interfaceName,
				InterfaceType = interfaceType,
				MaxConnections = maxConnections,
				RunAtOptions = runAtOptions,
				InterfaceObject = interfaceObject,
				InterfaceClientReference = interfaceClientReference,
				MenuLabel = menuLabel,
				Description = description,
				AllowCrossPageConnection = allowCrossPageConnection
			});
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
		}

		protected override void Render(HtmlTextWriter output)
		{
			this.RenderWebPart(output);
		}
	}

	/// <summary>
	/// The tool pane that the host shows beside a part; its tool parts are its child controls.
	/// </summary>
	public class ToolPane : Control
	{
		public WebPart SelectedWebPart { get; set; }

		public string ErrorText { get; set; } = "";
	}

	public class ToolPart : Control
	{
		public string Title { get; set; } = "";

		public ToolPane ParentToolPane
		{
			get
			{
				return this.Parent as ToolPane;
			}
		}

		public virtual void ApplyChanges()
		{
		}

		public virtual void SyncChanges()
		{
		}

		public virtual void CancelChanges()
		{
		}

		protected virtual void RenderToolPart(HtmlTextWriter output)
		{
			this.RenderChildren(output);
		}

		/// <summary>
		/// The host's page builds the child controls before it renders, as its PreRender does.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			this.EnsureChildControls();
			this.RenderToolPart(output);
		}
	}

	public class WebPartToolPart : ToolPart
	{
		public enum Properties
		{
			Title,
			Apply
		}

		/// <summary>
		/// The stand-in draws no standard tool part, so there is nothing to hide.
		/// </summary>
		public void Hide(Properties property)
		{
		}
	}

	public class CustomPropertyToolPart : ToolPart
	{
	}
}
