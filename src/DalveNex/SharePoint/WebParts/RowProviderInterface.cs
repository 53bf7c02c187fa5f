/*
 * Provider side of a SharePoint row connection; it only declares the init and ready events.
 */
using Microsoft.SharePoint.WebPartPages.Communication;

namespace DalveNex.SharePoint.WebParts
{
	public class RowProviderInterface : IRowProvider
	{
        public event RowProviderInitEventHandler RowProviderInit;

        public event RowReadyEventHandler RowReady;
	}
}
