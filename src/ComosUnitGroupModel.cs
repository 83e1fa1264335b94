/*
 * Holds one Comos unit group: Items keeps its unit items by UID, or is null when there are none,
 * and QuantitySymbol is passed to the unit base smart model the importer creates.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosUnitGroupModel : ComosModelBase
    {
        public Dictionary<string, ComosUnitItemModel> Items;
        #region Constructor
        public ComosUnitGroupModel(string uid) : base(uid)
        {
        }

        public ComosUnitGroupModel(XPathNavigator comosClass) : base(comosClass)
        {
        }
        #endregion "Constructor"

        #region Public Properties
        /// <summary>
        /// Looked up in the inherited Globals dictionary, as is SIUnit.
        /// </summary>
        public string QuantitySymbol
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.QuantitySymbol);
            }
        }

        public string SIUnit
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.SIUnit);
            }
        }
        #endregion "Public Properties"
    }
}
