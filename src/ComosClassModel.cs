/*
 * Wraps one Comos class read from the import XML. Both constructors hand the UID or the XPath node
 * to ComosModelBase, and each string property looks up a key in the inherited Globals dictionary
 * through Utilities.GetFromDictionary. The importer fills DataProperties and then reads these
 * values to build a meta class, its proxy and its parent link.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosClassModel : ComosModelBase
    {

        #region Constructor
        public ComosClassModel(string uid) : base(uid)
        {
        }

        public ComosClassModel(XPathNavigator comosClass) : base(comosClass)
        { 
        }
        #endregion "Constructor"

        #region Public Properties
        public string BaseUID
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.UID);
            }
        }

        public string Label
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Label);
            }
        }

        public string Class
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Class);
            }
        }

        public string UserClassification
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.UserClassification);
            }
        }

        public string FunctionalClassification
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.FunctionalClassification);
            }
        }
        public string HierachyClassification
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.HierarchyClassification);
            }
        }
        /// <summary>
        /// Holds the UID of the parent class. The importer parents the class to its system base
        /// class when this is blank, and otherwise looks the UID up among the classes it read.
        /// </summary>
        public string Inheritance
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Inheritance);
            }
        }
        /// <summary>
        /// Keyed by property UID; the importer assigns null here when the class node has no
        /// property elements.
        /// </summary>
        public Dictionary<string, ComosPropertyModel> DataProperties { get; set; }

        #endregion "Public Properties"

        #region Readonly Properties
        /// <summary>
        /// Covers both the null and the empty case, so callers can enumerate DataProperties after
        /// this one check.
        /// </summary>
        public Boolean HasDataProperties
        {
            get { return DataProperties != null && DataProperties.Count > 0; }
        }
        #endregion "Readonly Properties"




    }
}
