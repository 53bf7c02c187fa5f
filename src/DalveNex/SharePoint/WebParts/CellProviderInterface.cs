/*
 * Provider side of a SharePoint web part cell connection. The provider part calls
 * FireCellProviderInit and FireCellReady. Each raises its event only when someone subscribes and
 * then records success in a flag exposed as SentCellProviderInit or SentCell; those flags are only
 * ever set to true. Handling the consumer's CellConsumerInit copies the consumer's client script
 * function name into ClientJScriptFunction.
 */
namespace DalveNex.SharePoint.WebParts {
    using System.Runtime.InteropServices;
    using Microsoft.SharePoint.WebPartPages.Communication;

    /// <summary>
    /// Provider interface for scalar values.
    /// Must include the CellProviderInit, and CellReady events.
    /// A specific implementation may contain any number of additional
    /// methods and members.
    /// </summary>
    public class CellProviderInterface : ICellProvider {
        /// <summary>
        /// This event can be raised by the implementing provider web part when
        /// the provider interface is connected to a consumer interface 
        /// and it needs to send information about itself.
        /// </summary>
        public event CellProviderInitEventHandler CellProviderInit;

        /// <summary>
        /// This event must be raised by the implementing provider web part whenever
        /// the provider interface includes the value requested by a consumer.
        /// </summary>
        public event CellReadyEventHandler CellReady;

        /// <summary>
        /// Fires the CellProviderInit event
        /// </summary>
        /// <param name="fieldDescription">
        /// Contains field information.
        /// cellName - The string name of the cell.  In this sample, the field's display name or internal name
        /// cellDisplayName - The user visible string name of the cell.  In this sample, the field's display name
        /// </param>
        public void FireCellProviderInit(string cellName, string cellDisplayName) {
            if (CellProviderInit != null) {
                CellProviderInitEventArgs args = new CellProviderInitEventArgs();
                args.FieldName = cellName;
                args.FieldDisplayName = cellDisplayName;
                CellProviderInit(this, args);
                // This is set only after the handlers return without throwing; with no subscriber
                // the flag stays false.
                _sentCellProviderInit = true;
            }
        }

        /// <summary>
        /// Fires the CellReady event
        /// </summary>
        /// <param name="cellData">Cell value</param>
        public void FireCellReady(string cellValue) {
            // Without a subscriber the value is dropped and SentCell is not changed.
            if (CellReady != null) {
                //controls can and do pass null value, so we need to allow it to do so
                CellReadyEventArgs args = new CellReadyEventArgs();
                //Set the cell value
                args.Cell = cellValue;
                CellReady(this, args);
                _sentCell = true;
            }
        }

        //Handle CellConsumerInit to capture Client-side Function information that must be passed back
        //in the CellReady event
        public void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs) {
            // The sender must be a CellConsumerInterface, otherwise the cast throws
            // InvalidCastException. The consumer sets its function name before raising the event,
            // so the value read here is current.
            CellConsumerInterface consumerInterface = (CellConsumerInterface) sender;
            ClientJScriptFunction = consumerInterface.ClientSideJScriptFunction;
        }

        /// <summary>
        /// This lets the provider part see whether a value reached at least one subscriber.
        /// </summary>
        public bool SentCell {
            get {
                return _sentCell;
            }
        }

        /// <summary>
        /// True once an init event has been delivered to a subscriber.
        /// </summary>
        public bool SentCellProviderInit {
            get {
                return _sentCellProviderInit;
            }
        }

        private bool _sentCell = false;
        private bool _sentCellProviderInit = false;
        /// <summary>
        /// This remains the empty string until CellConsumerInit has run.
        /// </summary>
        public string ClientJScriptFunction = "";
    }
}
