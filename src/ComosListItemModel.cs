/*
 * Holds one value of a Comos selective list, with its indexed values read from child nodes into
 * XValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosListItemModel : ComosModelBase
    {
        #region Public Members
        /// <summary>
        /// Stays null until ReadInXValues sees at least one node; the importer takes the entry at
        /// index 1 as the selective item's value.
        /// </summary>
        public Dictionary<int, string> XValues;
        #endregion "Public Members"

        #region Constructor
        public ComosListItemModel(string uid) : base(uid)
        {
        }

        public ComosListItemModel(XPathNavigator comosClass) : base(comosClass)
        {
        }
        #endregion "Constructor"

        #region Public Methods
        /// <summary>
        /// Keys each node by its integer Index attribute and keeps the first node per index; nodes
        /// whose index does not parse are skipped. For example, indexes "1"→"A", "1"→"B" and
        /// "x"→"C" give {1: "A"}.
        /// </summary>
        public void ReadInXValues(XPathNodeIterator xvalues)
        {
            if (xvalues != null && xvalues.Count > 0)
            {
                XValues = new Dictionary<int,string>();
                while (xvalues.MoveNext())
                {
                    XPathNavigator xvalueNav = xvalues.Current;
                    int index;
                    if (Int32.TryParse(xvalueNav.GetAttribute(XmlStrings.Attributes.Index, ""),out index) && !XValues.ContainsKey(index))
                    {
                        XValues.Add(index,xvalueNav.Value);
                    }
                }
            }
        }
        #endregion "Public Methods"
    }
}
