/*
 * Provider side of a SharePoint list connection, declaring only the init, full-list ready and
 * partial-list ready events.
 */
using Microsoft.SharePoint.WebPartPages.Communication;

namespace DalveNex.SharePoint.WebParts
{
    public class TableProviderInterface : IListProvider
    {
        public event ListProviderInitEventHandler ListProviderInit;

        public event ListReadyEventHandler ListReady;

        public event PartialListReadyEventHandler PartialListReady;
    }
}
