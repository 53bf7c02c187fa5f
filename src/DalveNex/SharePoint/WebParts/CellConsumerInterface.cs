/*
 * Consumer side of a SharePoint web part cell connection. The consumer part calls
 * FireCellConsumerInit, which stores the client script function name and raises CellConsumerInit
 * so a provider can read that name from the sender. The provider then raises CellReady, which is
 * handled here and keeps the cell as text in CellValue. Provider init information is ignored.
 */
namespace DalveNex.SharePoint.WebParts {
    using System;
    using Microsoft.SharePoint.WebPartPages.Communication;

    /// <summary>
    /// Consumer interface for scalar values.
    /// Contains CellConsumerInit, and CellReady methods that are implemented 
    /// by consumer web parts.
    /// </summary>
    public class CellConsumerInterface : ICellConsumer {
        /// <summary>
        /// This value is set to the client-side javascript function the provider
        /// specifies.  It's passed back in the CellReady event args.
        /// </summary>
        public string ClientSideJScriptFunction;

        /// <summary>
        /// This event must be raised by the implementing consumer web part to
        /// request the provider interface send an initial CellProviderInit event.
        /// </summary>
        public event CellConsumerInitEventHandler CellConsumerInit;
 
        /// <summary>
        /// Fires the CellConsumerInit event
        /// </summary>
        /// <param name="fieldDescription">
        /// Contains field information of Cell to receive.
        /// CellName - This parameter specifies the internal view field name
        /// CellDisplayName - This parameter specifies the displayed view field name
        /// </param>
        public void FireCellConsumerInit(string CellName, string ClientJScriptFunction) {
            // With no subscriber nothing happens, so ClientSideJScriptFunction is not stored
            // either.
            if (CellConsumerInit != null) {
                CellConsumerInitEventArgs args = new CellConsumerInitEventArgs();
                args.FieldName = CellName;
                // The display name is set to the same internal name, since no separate display
                // name is taken.
                args.FieldDisplayName = CellName;
                // This is stored before the event is raised because the provider's handler reads
                // it from the sender during the call.
                ClientSideJScriptFunction = ClientJScriptFunction;
                CellConsumerInit(this, args);
            }
        }

        /// <summary>
        /// This consumer interface does not use the CellProviderInitEvent to pass information to
        /// the consumer web part
        /// </summary>
        /// <param name="sender">The provider's interface</param>
        /// <param name="cellProviderInitArgs">Arguments for the event</param>
        public void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitArgs) {
        }

        public string CellValue = "";
        public void CellReady(object sender, CellReadyEventArgs cellReadyArgs) {
            try {
                //This method's signature is defined by the ICellConsumer and
                //CellReadyEventArgs interfaces so that it may be used independently
                //of the provider and consumer interfaces.
                if (cellReadyArgs.Cell != null) {
                    // A null cell leaves CellValue as it was, which is initially the empty string.
                    CellValue = cellReadyArgs.Cell.ToString();
                }
            }
            catch (Exception e) {
                // Callers see a plain Exception carrying only the message, not the original
                // exception type.
                throw new Exception(e.Message);
            }
        }
    }
}
