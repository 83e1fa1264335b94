/*
 * Holds one Comos unit item whose values all come from the inherited Globals dictionary as
 * strings. The importer parses Factor and AddTerm with the invariant culture into the unit item's
 * Factor and Offset, and passes Symbol to the factory.
 */
using System.Xml.XPath;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosUnitItemModel : ComosModelBase
    {

        #region Constructor
        public ComosUnitItemModel(string uid) : base(uid)
        {
        }

        public ComosUnitItemModel(XPathNavigator comosClass) : base(comosClass)
        {
        }
        #endregion "Constructor"

        #region Public Properties
        /// <summary>
        /// Kept as the raw string; text that does not parse leaves the unit item's factor as the
        /// factory set it.
        /// </summary>
        public string Factor
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Factor);
            }
        }

        public string AddTerm
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.AddTerm);
            }
        }

        public string Symbol
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Symbol);
            }
        }
        public string IsSIUnit
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.IsSIUnit);
            }
        }
        #endregion "Public Properties"
    }
}
