/*
 * Holds one Comos standard table, which the importer turns into a selective list: Items keeps its
 * values by UID, and Type gives the code for the list's value type.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosListModel : ComosModelBase
    {
        /// <summary>
        /// Null when the table has no value nodes; the importer then creates the list without
        /// items.
        /// </summary>
        public Dictionary<string, ComosListItemModel> Items;

        #region Public Properties
        public string Type
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Type);
            }
        }
        #endregion "Public Properties"

        #region Constructor
        public ComosListModel(string uid) : base(uid)
        {
        }

        public ComosListModel(XPathNavigator comosClass) : base(comosClass)
        {
        }
        #endregion "Constructor"
    }
}
