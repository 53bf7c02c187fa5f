// Stand-in for SharePoint (the host, which can't be had here): the web part connection
// interfaces of Microsoft.SharePoint.WebPartPages.Communication that src/ implements and calls.
using System;
using System.Data;

namespace Microsoft.SharePoint.WebPartPages.Communication
{
	public enum ConnectionRunAt
	{
		None,
		Server,
		Client,
		ServerAndClient
	}

	public class InitEventArgs : EventArgs
	{
	}

	public class CellConsumerInitEventArgs : InitEventArgs
	{
		public string FieldName;
		public string FieldDisplayName;
	}

	public class CellProviderInitEventArgs : InitEventArgs
	{
		public string FieldName;
		public string FieldDisplayName;
	}

	public class CellReadyEventArgs : EventArgs
	{
		public object Cell;
	}

	/// <summary>
	/// Carries only FieldDisplayList here; SharePoint's RowProviderInitEventArgs also has
	/// FieldList.
	/// </summary>
	public class RowProviderInitEventArgs : InitEventArgs
	{
		public string[] FieldDisplayList;
	}

	public class RowReadyEventArgs : EventArgs
	{
		public DataRow[] Rows;
		public string SelectionStatus;
	}

	/// <summary>
	/// Empty in this stub; SharePoint's ListProviderInitEventArgs carries FieldList and
	/// FieldDisplayList.
	/// </summary>
	public class ListProviderInitEventArgs : InitEventArgs
	{
	}

	public class ListReadyEventArgs : EventArgs
	{
		public DataTable List;
	}

	public class PartialListReadyEventArgs : EventArgs
	{
	}

	public delegate void CellConsumerInitEventHandler(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);
	public delegate void CellProviderInitEventHandler(object sender, CellProviderInitEventArgs cellProviderInitEventArgs);
	public delegate void CellReadyEventHandler(object sender, CellReadyEventArgs cellReadyEventArgs);
	public delegate void RowProviderInitEventHandler(object sender, RowProviderInitEventArgs rowProviderInitEventArgs);
	public delegate void RowReadyEventHandler(object sender, RowReadyEventArgs rowReadyEventArgs);
	public delegate void ListProviderInitEventHandler(object sender, ListProviderInitEventArgs listProviderInitEventArgs);
	public delegate void ListReadyEventHandler(object sender, ListReadyEventArgs listReadyEventArgs);
	public delegate void PartialListReadyEventHandler(object sender, PartialListReadyEventArgs partialListReadyEventArgs);

	public interface ICellConsumer
	{
		event CellConsumerInitEventHandler CellConsumerInit;
		void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitArgs);
		void CellReady(object sender, CellReadyEventArgs cellReadyArgs);
	}

	public interface ICellProvider
	{
		event CellProviderInitEventHandler CellProviderInit;
		event CellReadyEventHandler CellReady;
		void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);
	}

	public interface IRowConsumer
	{
		void RowProviderInit(object sender, RowProviderInitEventArgs rowProviderInitEventArgs);
		void RowReady(object sender, RowReadyEventArgs rowReadyEventArgs);
	}

	public interface IRowProvider
	{
		event RowProviderInitEventHandler RowProviderInit;
		event RowReadyEventHandler RowReady;
	}

	public interface IListConsumer
	{
		void ListProviderInit(object sender, ListProviderInitEventArgs listProviderInitEventArgs);
		void ListReady(object sender, ListReadyEventArgs listReadyEventArgs);
		void PartialListReady(object sender, PartialListReadyEventArgs partialListReadyEventArgs);
	}

	public interface IListProvider
	{
		event ListProviderInitEventHandler ListProviderInit;
		event ListReadyEventHandler ListReady;
		event PartialListReadyEventHandler PartialListReady;
	}
}
