/*
 * Reads a Comos XML export and turns it into a Situation of smart models. ReadMetaConfiguration
 * first fills UID-keyed dictionaries that pair each Comos model with a smart model slot that is
 * still empty. InternalBuildSmartModelSituation then creates selective lists, unit groups and unit
 * items, followed by meta classes with their properties and proxies, storing each result back into
 * its pair. The order matters: TryCreateMetaProperty finds units and lists only through pairs
 * already filled, and the final passes set parent and reference links once every class exists. All
 * created models are collected in the Situation's AllModels list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;

using UBIK.Kernel;
using UBIK.SmartModelling.Common;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.CommonAccess;
using UBIK.SmartModelling.Common.SmartModels.Models.Proxy;

namespace UBIK.SmartModelling.DataExchange
{
    public class ComosSmartModelImporter : SmartModelImporter
    {
        /// <summary>
        /// Index of the XValue used as a selective item's Value; items with no entry at this index
        /// get no Value.
        /// </summary>
        private const int LISTITEM_VALUE_INDEX = 1;
        private const string DEFAULT_NAMESPACE = "Comos";
        private const string DEFAULT_NAMESPACE_PROXY = "Comos.Interface";
        /// <summary>
        /// These four values define the extra ComosUID property given to each class without
        /// Inheritance; its proxy property uses comosUid as external key and is marked as external
        /// primary key.
        /// </summary>
        private const string COMOSUID_PROPERTY_EXTERNAL_KEY = "comosUid";
        private const string COMOSUID_PROPERTY_NAME = "ComosUID";
        private const string COMOSUID_PROPERTY_DESCR = "SystemUID (Comos)";
        private const PropertyTypes COMOSUID_PROPERTY_TYPE = PropertyTypes.String;
        /// <summary>
        /// Prepended to a meta class name to name its proxy, so class Pump gets proxy PROXY_Pump.
        /// </summary>
        private const string PREFIX_METAPROXY = "PROXY_";

        
        #region Public Properties
        public String DefaultNameSpace { get; protected set; }
        /// <summary>
        /// Checked when the situation is built, not in the constructor.
        /// </summary>
        public String ImportFilePath { get;  protected set; }
        /// <summary>
        /// Reads and writes the inherited UbikEnvironment.
        /// </summary>
        public UBIKEnvironment Environment { get { return UbikEnvironment; } protected set { UbikEnvironment = value; } }
        #endregion "Public Properties"

        #region Private Fields
        /// <summary>
        /// Read classes keyed by Comos UID; the SmartModel side stays null until the build creates
        /// the meta class.
        /// </summary>
        private Dictionary<string, ComosSmartModelPair> m_comosSMMetaclasses = new Dictionary<string, ComosSmartModelPair>();
        /// <summary>
        /// Proxy per class UID, looked up when linking parent proxies and link targets.
        /// </summary>
        private Dictionary<string, SMMetaProxy> m_comosSMMetaproxies = new Dictionary<string, SMMetaProxy>();
        /// <summary>
        /// Proxy property per data property UID, used by the link pass to set the target proxy.
        /// </summary>
        private Dictionary<string, SMMetaProxyProperty> m_comosSMMetaproxyProperties = new Dictionary<string, SMMetaProxyProperty>();

        /// <summary>
        /// Selective lists keyed by standard table UID; TryCreateMetaProperty finds a property's
        /// list here by its StdTable value.
        /// </summary>
        private Dictionary<string, ComosSmartModelPair> m_comosSMSelectiveLists = new Dictionary<string, ComosSmartModelPair>();
        /// <summary>
        /// Link properties that have a target, filled while meta properties are created and
        /// resolved after all classes exist.
        /// </summary>
        private Dictionary<string, ComosSmartModelPair> m_comosLinkSMMetaProperties = new Dictionary<string, ComosSmartModelPair>();
        private Dictionary<string, ComosSmartModelPair> m_comosSMUnitGroups= new Dictionary<string, ComosSmartModelPair>();
        /// <summary>
        /// Unit items keyed by their own UID across all groups, with the first group winning on a
        /// repeated UID; properties find their unit here.
        /// </summary>
        private Dictionary<string, ComosSmartModelPair> m_comosSMUnitItems = new Dictionary<string, ComosSmartModelPair>();

        #endregion "Private Fields"

        /// <summary>
        /// Replaces the static XmlNSManager used by every read method, so the namespace manager
        /// always comes from the most recently constructed importer. The environment is stored as
        /// given, null included.
        /// </summary>
        public ComosSmartModelImporter(string importPath, string nameSpace = DEFAULT_NAMESPACE, UBIKEnvironment environment = null)
        {
            ComosSmartModelImporter.XmlNSManager = new ComosXmlNamespaceManager(new NameTable());
            DefaultNameSpace = nameSpace;
            ImportFilePath = importPath;
            Environment = environment;
        }

        /// <summary>
        /// Returns an empty Situation, without error, when the path is blank or names no existing
        /// file.
        /// </summary>
        protected override Situation InternalBuildSmartModelSituation()
        {
            Situation importSituation = new Situation();

            // Read and parse import file
            if (!String.IsNullOrWhiteSpace(ImportFilePath))
            { 
                if( File.Exists(ImportFilePath) )
                {
                    XPathDocument xpDoc;
                    // DTDs are ignored, and with no resolver no external resource is fetched while
                    // the file loads.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    // The reader is disposed once the XPathDocument holds the whole document in
                    // memory.
                    using (XmlReader reader = XmlReader.Create(ImportFilePath, readerSettings))
                        xpDoc = new XPathDocument(reader);
                    XPathNavigator nav = xpDoc.CreateNavigator();
                    // Read errors are passed on to the caller, so a bad file gives an exception
                    // rather than a partial or empty model set.
                    ReadMetaConfiguration(nav);

                    #region Unit and SelectiveList Smartmodels

                    // Selective lists are built before classes because TryCreateMetaProperty reads
                    // each list's SmartModel from its pair; a list Type code such as N is mapped
                    // to Double.
                    foreach (var comosPair in m_comosSMSelectiveLists.Values)
                    {
                        ComosListModel comosSelList = (ComosListModel)comosPair.ComosModel;
                        SMSelectiveList smList = CommonAccess.SmartModelFactory.CreateSelectiveListSmartModel(Guid.NewGuid(), DefaultNameSpace, comosSelList.Name, null, EvaluatePropertyType(comosSelList.Type));
                        comosPair.SmartModel = smList;
                        SetInternationalDescriptions(comosSelList, smList);
                        importSituation.AllModels.Add(smList);
                        
                        // A table without values still yields an empty selective list.
                        if (comosSelList.Items == null)
                            continue;

                        foreach (var comosItem in comosSelList.Items.Values)
                        {
                            SMSelectiveItem smItem;
                            if (TryCreateSelectiveItem(comosItem, out smItem))
                            {
                                // The item is linked both ways: added to the list and pointed back
                                // at it.
                                smList.SelectiveItems.Add(smItem);
                                smItem.SelectiveList = smList;
                                importSituation.AllModels.Add(smItem);
                            }
                        }
                    }

                    // Unit groups come next, also ahead of classes, since numeric properties look
                    // up the unit items registered here.
                    foreach (var comosPair in m_comosSMUnitGroups.Values)
                    {
                        ComosUnitGroupModel comosGroup = (ComosUnitGroupModel)comosPair.ComosModel;
                        SMUnit smGroup = CommonAccess.SmartModelFactory.CreateUnitBaseSmartModel(Guid.NewGuid(), DefaultNameSpace, comosGroup.Name, null, comosGroup.QuantitySymbol);
                        comosPair.SmartModel = smGroup;
                        SetInternationalDescriptions(comosGroup, smGroup);
                        importSituation.AllModels.Add(smGroup);

                        if (comosGroup.Items == null)
                            continue;

                        foreach (var comosItem in comosGroup.Items.Values)
                        {
                            SMUnitItem smItem = CommonAccess.SmartModelFactory.CreateUnitItemSmartModel(Guid.NewGuid(), DefaultNameSpace, comosItem.Name, null, 1, 0, comosItem.Symbol, smGroup);
                            smGroup.UnitItems.Add(smItem);
                            
                            if (smItem != null)
                            {
                                // Factor
                                double smFactor;
                                // The file's numbers use a dot as decimal separator, whatever the
                                // current culture; for example "1.5" parses as 1.5.
                                if (Double.TryParse(comosItem.Factor, NumberStyles.Float, CultureInfo.InvariantCulture, out smFactor))
                                    smItem.Factor = smFactor;
                                // AddTerm
                                double smAddTerm;
                                // When a value is missing or does not parse, Factor or Offset
                                // keeps whatever the factory gave it.
                                if (Double.TryParse(comosItem.AddTerm, NumberStyles.Float, CultureInfo.InvariantCulture, out smAddTerm))
                                    smItem.Offset = smAddTerm;
                                
                                // Registered by UID so TryCreateMetaProperty can resolve a
                                // property's Unit; a UID seen before keeps its first item.
                                if (!m_comosSMUnitItems.ContainsKey(comosItem.UID))
                                    m_comosSMUnitItems.Add(comosItem.UID, new ComosSmartModelPair(comosItem, smItem));
                                SetInternationalDescriptions(comosItem, smItem);
                                importSituation.AllModels.Add(smItem);
                            }
                        }
                    }

                    #endregion "Unit and SelectiveList Smartmodels"
                    
                    #region Class with data Properties Smartmodels

                    // Each class becomes a meta class named after the Comos Name with the English
                    // description, plus a proxy that carries the Comos UID as ExternalID.
                    foreach (var comosPair in m_comosSMMetaclasses.Values)
                    {

                        #region Process ComosClass

                        ComosClassModel comosClass = (ComosClassModel)comosPair.ComosModel;      // ref to ComosClassModel
                        SMMetaClass smMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(Guid.NewGuid(), DefaultNameSpace, comosClass.Name, comosClass.GetInternationalDescription(XmlStrings.Languages.English) , null);
                        SetInternationalDescriptions(comosClass, smMetaClass);
                        comosPair.SmartModel = smMetaClass;     // ref to smartModel
                        importSituation.AllModels.Add(smMetaClass);

                        // Add additional attribute to persist comosUID of smartModel representation
                        SMMetaProxy smProxy = CreateSMMetaProxy(smMetaClass, comosClass.UID);
                        SetInternationalDescriptions(comosClass, smProxy);
                        // Registered for the parent and link passes below.
                        if (!m_comosSMMetaproxies.ContainsKey(comosClass.UID))
                            m_comosSMMetaproxies.Add(comosClass.UID, smProxy);
                        importSituation.AllModels.Add(smProxy);

                        // Only classes without Inheritance get the ComosUID property, so it sits
                        // at the root of each hierarchy.
                        if (String.IsNullOrWhiteSpace(comosClass.Inheritance))
                        {
                            SMMetaProperty comosUIDProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(Guid.NewGuid(), DefaultNameSpace, COMOSUID_PROPERTY_NAME, COMOSUID_PROPERTY_DESCR, COMOSUID_PROPERTY_TYPE);
                                SMMetaClass2MetaProperty comosUIDClassProperty = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), smMetaClass, comosUIDProperty);
                            smMetaClass.MetaProperties.Add(comosUIDClassProperty);
                            // Imports, exports and serves as the external primary key, under the
                            // external key comosUid.
                            SMMetaProxyProperty comosUIDPropertyProxy = CreateSMMetaProxyProperty(smProxy, comosUIDProperty, COMOSUID_PROPERTY_EXTERNAL_KEY, true, true, true, true);
                            importSituation.AllModels.Add(comosUIDProperty);
                            importSituation.AllModels.Add(comosUIDClassProperty);
                            importSituation.AllModels.Add(comosUIDPropertyProxy);
                        }

                        #endregion "Process ComosClass"

                        #region Process Data Properties

                        if (comosClass.HasDataProperties)
                        {
                            foreach (var comosDataProp in comosClass.DataProperties.Values)
                            {
                                SMMetaProperty smProperty;
                                // Besides building the property, this resolves its unit and
                                // selective list and registers link properties for the link pass.
                                if (TryCreateMetaProperty(comosDataProp, out smProperty))
                                {
                                    SMMetaClass2MetaProperty smProperty2Parent = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), smMetaClass, smProperty);
                                    smMetaClass.MetaProperties.Add(smProperty2Parent);
                                    importSituation.AllModels.Add(smProperty);
                                    
                                    // Export ?
                                    bool export = ComosStrings.SyncMethod.Client.Equals(comosDataProp.SyncMethod) || ComosStrings.SyncMethod.Timestamp.Equals(comosDataProp.SyncMethod);
                                    // Import ?
                                    bool import = ComosStrings.SyncMethod.Master.Equals(comosDataProp.SyncMethod) || ComosStrings.SyncMethod.Timestamp.Equals(comosDataProp.SyncMethod);
                                    
                                    // The SyncMethod sets the direction: Client exports only,
                                    // Master imports only, Timestamp does both, and any other
                                    // value does neither.
                                    SMMetaProxyProperty smMetaProxyProperty = CreateSMMetaProxyProperty(smProxy, smProperty, comosDataProp.UID, true, import, export);
                                    smProxy.MetaProxyProperties.Add(smMetaProxyProperty);
                                    SetInternationalDescriptions(comosDataProp, smMetaProxyProperty);

                                    // The first registration per property UID wins; the link pass
                                    // sets the target proxy on the property found here.
                                    if (!m_comosSMMetaproxyProperties.ContainsKey(comosDataProp.UID))
                                        m_comosSMMetaproxyProperties.Add(comosDataProp.UID, smMetaProxyProperty);

                                    importSituation.AllModels.Add(smMetaProxyProperty);
                                }
                            }
                        }

                        #endregion "Process Data Properties"

                    }

                    // BaseClass
                    SMMetaClass smBaseMetaClass = CommonAccess.SmartModelFactory.CreateMetaClassSmartModel(Guid.NewGuid(), null, "NAMEDBASECLASS", null, null);
                    // Every root class is parented to this system base class, which is created
                    // once per build with no namespace.
                    smBaseMetaClass.IsSystemObject = true;
                    importSituation.AllModels.Add(smBaseMetaClass);
                    #endregion "Class with data Properties Smartmodels"

                    #region Link all classes parent-child
                    // Parents are linked in a second pass so that a child may appear before its
                    // parent in the file. For example, class B with Inheritance equal to A's UID
                    // gets A's meta class as Parent, and B's proxy gets A's proxy as Parent.
                    foreach (var comosPair in m_comosSMMetaclasses.Values)
                    {
                        ComosClassModel comosClass = (ComosClassModel)comosPair.ComosModel;
                        SMMetaClass smMetaClass = (SMMetaClass)comosPair.SmartModel;

                        ComosSmartModelPair comosPairParent;
                        if (!String.IsNullOrWhiteSpace(comosClass.Inheritance))
                        {
                            // An Inheritance UID that matches no read class leaves Parent unset.
                            if (m_comosSMMetaclasses.TryGetValue(comosClass.Inheritance, out comosPairParent))
                            {
                                if (comosPairParent != null)
                                {
                                    // The proxy parent is set only when both the class and its
                                    // parent have registered proxies.
                                    smMetaClass.Parent = (SMMetaClass)comosPairParent.SmartModel;
                                    SMMetaProxy smProxy;
                                    if (m_comosSMMetaproxies.TryGetValue(comosClass.UID, out smProxy))
                                    {
                                        SMMetaProxy parentProxy;
                                        if (m_comosSMMetaproxies.TryGetValue(comosPairParent.ComosModel.UID, out parentProxy))
                                            smProxy.Parent = parentProxy;
                                    }
                                }
                            }
                        }
                        else
                        {
                            smMetaClass.Parent = smBaseMetaClass;
                        }
                    }
                    #endregion "Link all classes parent-child"

                    #region Link all links
                    // Runs after all classes are built, so a link target can be any class in the
                    // file, whatever its position.
                    foreach (var linkPropPair in m_comosLinkSMMetaProperties.Values)
                    {
                        ComosPropertyModel comosProperty = (ComosPropertyModel)linkPropPair.ComosModel;
                        // Only the Reference link type targets a class; other link types keep no
                        // reference.
                        if (comosProperty.LinkType == ComosStrings.LinkTypes.Reference)
                        {
                            ComosSmartModelPair comosMetaObjPair;
                            // A target UID not among the read classes leaves the property without
                            // a reference.
                            if (m_comosSMMetaclasses.TryGetValue(comosProperty.LinkTarget, out comosMetaObjPair))
                            {
                                SMMetaProperty metaProp = (SMMetaProperty)linkPropPair.SmartModel;

                                // The property stores the target meta class by UBIKID and name,
                                // and its proxy property points at the target class's proxy.
                                metaProp.ReferenceUID = comosMetaObjPair.SmartModel.UBIKID;
                                metaProp.ReferenceName = comosMetaObjPair.SmartModel.Name;
                                SMMetaProxyProperty smMetaProxyProp;
                                if (m_comosSMMetaproxyProperties.TryGetValue(linkPropPair.ComosModel.UID, out smMetaProxyProp))
                                {

                                    SMMetaProxy smProxy;
                                    if (m_comosSMMetaproxies.TryGetValue(comosMetaObjPair.ComosModel.UID, out smProxy))
                                        smMetaProxyProp.ReferenceTargetMetaProxy = smProxy;
                                }
                            }
                        }
                    }
                    #endregion "Link all links"
                }
            }
            // Models come back in creation order: lists and their items, unit groups and their
            // items, classes with their properties and proxies, then the base class.
            return importSituation;
        }

        /// <summary>
        /// Returns null when metaClass is null. The proxy lives in the Comos.Interface namespace,
        /// copies the class description and gets ExternalID only for a non-empty key.
        /// </summary>
        private SMMetaProxy CreateSMMetaProxy(SMMetaClass metaClass, string externalKey)
        {
            SMMetaProxy smProxy = null;

            if (metaClass != null)
            {
                smProxy = CommonAccess.SmartModelFactory.CreateMetaProxySmartModel(Guid.NewGuid(), DEFAULT_NAMESPACE_PROXY, PREFIX_METAPROXY + metaClass.Name, metaClass.Description, null, metaClass);

                if (!string.IsNullOrEmpty(externalKey))
                {
                    smProxy.ExternalID = externalKey;
                }
            }

            return smProxy;
        }

        /// <summary>
        /// Returns null when either argument is null. The proxy property takes the importer's
        /// DefaultNameSpace, not the proxy's namespace, and keeps no external ID when the key is
        /// empty.
        /// </summary>
        private SMMetaProxyProperty CreateSMMetaProxyProperty(SMMetaProxy metaProxy, SMMetaProperty metaProperty, string externalKey, bool isActive = true, bool import = true, bool export = true, bool externalPrimaryKey = false)
        {
            SMMetaProxyProperty smProperty = null;

            if (metaProxy != null && metaProperty != null)
            {
                smProperty = metaProxy.CreateMetaProxyProperty(metaProperty);
                smProperty.Namespace = this.DefaultNameSpace;
                smProperty.Import = import;
                smProperty.Export = export;

                if (!String.IsNullOrEmpty(externalKey))
                {
                    smProperty.ExternalPropertyID = externalKey;

                }
                smProperty.IsExternalPrimaryKey = externalPrimaryKey;
            }


            return smProperty;
        }

        #region Private Methods
        #region Create Smartmodels
        /// <summary>
        /// Builds the property name from Tab and Name: Tab Process and Name Temp give Process_Temp,
        /// and a blank Tab gives just Temp. Returns false only when the factory returns null. Unit
        /// items and selective lists must already be built, since they are read from their pairs.
        /// </summary>
        private Boolean TryCreateMetaProperty(ComosPropertyModel comosProp, out SMMetaProperty smMetaProperty)
        {
            smMetaProperty = null;
            string name = "";
            if (!String.IsNullOrWhiteSpace(comosProp.Tab))
                name = comosProp.Tab + "_";
            name += comosProp.Name;

            smMetaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(Guid.NewGuid(), DefaultNameSpace, name, comosProp.GetInternationalDescription(XmlStrings.Languages.English), EvaluatePropertyType(comosProp));
            if (smMetaProperty != null)
            {
                SetInternationalDescriptions(comosProp, smMetaProperty);
                smMetaProperty.Category = comosProp.Tab;
                smMetaProperty.MultiLanguage = comosProp.IsMultiLanguage;
                // Numeric properties take the Format string and, when Unit holds the UID of a
                // known unit item, that unit item.
                if (comosProp.IsNumeric)
                {
                    smMetaProperty.FormatString = comosProp.Format;
                    if (!String.IsNullOrWhiteSpace(comosProp.Unit))
                    {
                        ComosSmartModelPair comosUnitItemPair;
                        if (m_comosSMUnitItems.TryGetValue(comosProp.Unit, out comosUnitItemPair))
                            smMetaProperty.UnitItem = (SMUnitItem)comosUnitItemPair.SmartModel;
                    }

                    if (comosProp.IsRange)
                    {
                    }
                }
                // Alphanumeric and memo properties, both mapped to String, take the Comos Length
                // as string length.
                if (comosProp.IsAlphanumeric || comosProp.IsMemo)
                {
                    smMetaProperty.StringLen = comosProp.Length;
                }
                // StdTable holds a standard table UID; a value that matches no read table leaves
                // SelectiveList unset.
                if (comosProp.StdTable != null)
                {
                    ComosSmartModelPair comosListPair;
                    if (m_comosSMSelectiveLists.TryGetValue(comosProp.StdTable, out comosListPair))
                    {
                        if (comosListPair != null)
                           smMetaProperty.SelectiveList = (SMSelectiveList)comosListPair.SmartModel;
                    }
                }
                // Links with a target are kept for the link pass, which can resolve them only
                // after all classes exist.
                if (comosProp.IsLink && !String.IsNullOrWhiteSpace(comosProp.LinkTarget))
                {
                    if (!m_comosLinkSMMetaProperties.ContainsKey(comosProp.UID))
                        m_comosLinkSMMetaProperties.Add(comosProp.UID, new ComosSmartModelPair(comosProp, smMetaProperty));
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns false only when the factory returns null; the item's Value comes from the XValue
        /// at LISTITEM_VALUE_INDEX when one is present.
        /// </summary>
        private Boolean TryCreateSelectiveItem(ComosListItemModel comosListItem, out SMSelectiveItem smSelectiveItem)
        {
            smSelectiveItem = null;

            smSelectiveItem = CommonAccess.SmartModelFactory.CreateSelectiveItemSmartModel(Guid.NewGuid(), DefaultNameSpace, comosListItem.Name, comosListItem.GetInternationalDescription(XmlStrings.Languages.English), null);
            if (smSelectiveItem != null)
            {
                string value;
                if (comosListItem.XValues != null && comosListItem.XValues.TryGetValue(LISTITEM_VALUE_INDEX, out value))
                    smSelectiveItem.Value = value;
                SetInternationalDescriptions(comosListItem, smSelectiveItem);
                
                return true;
            }
            else
                return false;
        }

        #endregion "Create Smartmodels"

        #region Utilities
        /// <summary>
        /// The first matching flag decides, in this order, so a property flagged as both
        /// alphanumeric and link maps to String; when none of the flags is set, the result is
        /// Unknown.
        /// </summary>
        private PropertyTypes EvaluatePropertyType(ComosPropertyModel comosProp)
        {
            if (comosProp.IsAlphanumeric) return PropertyTypes.String;
            if (comosProp.IsNumeric) return PropertyTypes.Double;
            if (comosProp.IsDate) return PropertyTypes.DateTime;
            if (comosProp.IsFileSelection) return PropertyTypes.FileSelection;
            if (comosProp.IsLink) return PropertyTypes.Link;
            if (comosProp.IsCheckbox) return PropertyTypes.Boolean;
            if (comosProp.IsMemo) return PropertyTypes.String;
            return PropertyTypes.Unknown;
        }

        /// <summary>
        /// Maps a list Type code: A and C give String, N gives Double, and anything else, null
        /// included, gives Unknown.
        /// </summary>
        private PropertyTypes EvaluatePropertyType(string comosType)
        {
            switch (comosType)
            {
                case "A":
                case "C":
                    return PropertyTypes.String;
                case "N":
                    return PropertyTypes.Double;
                default:
                    return PropertyTypes.Unknown;
            }
        }

        /// <summary>
        /// Copies one description per localized language, skipping languages the smart model
        /// already has, so a description set earlier is kept.
        /// </summary>
        private void SetInternationalDescriptions(ComosModelBase comosModel, SMObject smartModel)
        {
            if (comosModel.Localizations != null)
            {
                foreach (var language in comosModel.Localizations.Keys)
                {
                    if (!smartModel.DescriptionsByLanguage.ContainsKey(language))
                        smartModel.DescriptionsByLanguage.Add(language, comosModel.GetInternationalDescription(language));
                }
            }
        }

        #endregion "Utilities"

        #region Read in
        /// <summary>
        /// Any exception stops reading and is passed on to the caller.
        /// </summary>
        private void ReadMetaConfiguration(XPathNavigator nav)
        {
            try
            {
                // Classes come first, each read with its property elements; a UID already read
                // keeps its first class.
                XPathNodeIterator classNode = nav.Select(XmlStrings.XPath.Object, XmlNSManager);
                if (classNode != null)
                {
                    while (classNode.MoveNext())
                    {
                        XPathNavigator classNav = classNode.Current;
                        ComosClassModel classModel = new ComosClassModel(classNav);
                        this.ReadConfiguration(classNav, classModel);
                        XPathNodeIterator propNode = classNav.Select(XmlStrings.XPath.Element, XmlNSManager);
                        classModel.DataProperties = this.ReadPropertyModels(propNode);

                        if (!m_comosSMMetaclasses.ContainsKey(classModel.UID))
                            m_comosSMMetaclasses.Add(classModel.UID, new ComosSmartModelPair(classModel, null));
                    }
                }

                // Standard tables are read with their values and deduplicated by UID in the same
                // way.
                XPathNodeIterator listNode = nav.Select(XmlStrings.XPath.StandardTable, XmlNSManager);
                if (listNode != null)
                {
                    while (listNode.MoveNext())
                    {
                        XPathNavigator listNav = listNode.Current;
                        ComosListModel listModel = new ComosListModel(listNav);
                        this.ReadConfiguration(listNav, listModel);
                        XPathNodeIterator listItemNode = listNav.Select(XmlStrings.XPath.StandardValue, XmlNSManager);
                        listModel.Items = this.ReadListItemModels(listItemNode);

                        if (!m_comosSMSelectiveLists.ContainsKey(listModel.UID))
                            m_comosSMSelectiveLists.Add(listModel.UID, new ComosSmartModelPair(listModel, null));
                    }
                }

                // Unit groups are read with their unit items, again keeping the first per UID.
                XPathNodeIterator unitGroupNode = nav.Select(XmlStrings.XPath.UnitGroup, XmlNSManager);
                if (unitGroupNode != null)
                {
                    while (unitGroupNode.MoveNext())
                    {
                        XPathNavigator unitGrpNav = unitGroupNode.Current;
                        ComosUnitGroupModel unitGrpModel = new ComosUnitGroupModel(unitGrpNav);
                        this.ReadConfiguration(unitGrpNav, unitGrpModel);
                        XPathNodeIterator unitItemNode = unitGrpNav.Select(XmlStrings.XPath.UnitItem, XmlNSManager);
                        unitGrpModel.Items = this.ReadUnitItemModels(unitItemNode);

                        if (!m_comosSMUnitGroups.ContainsKey(unitGrpModel.UID))
                            m_comosSMUnitGroups.Add(unitGrpModel.UID, new ComosSmartModelPair(unitGrpModel, null));
                    }
                }
            }
            catch(Exception)
            { 
                throw;
            }
        }

        /// <summary>
        /// Selects the globals, localization and settings nodes under the given node and hands all
        /// three sets to the model's ReadInConfiguration.
        /// </summary>
        private void ReadConfiguration(XPathNavigator xpathNav, ComosModelBase comosBase)
        {
            XPathNodeIterator globals = xpathNav.Select(XmlStrings.XPath.Globals, XmlNSManager);
            XPathNodeIterator localizations = xpathNav.Select(XmlStrings.XPath.Localization, XmlNSManager);
            XPathNodeIterator settings = xpathNav.Select(XmlStrings.XPath.Settings, XmlNSManager);
            comosBase.ReadInConfiguration(globals, localizations, settings);
        }

        /// <summary>
        /// Returns null rather than an empty dictionary when there are no nodes, so callers check
        /// for null. Properties are keyed by UID, and the first one wins.
        /// </summary>
        private Dictionary<string, ComosPropertyModel> ReadPropertyModels(XPathNodeIterator props)
        {
            if (props != null && props.Count > 0)
            {
                Dictionary<string, ComosPropertyModel> propDict = new Dictionary<string, ComosPropertyModel>();
                while (props.MoveNext())
                {
                    XPathNavigator propNav = props.Current;
                    ComosPropertyModel propModel = new ComosPropertyModel(propNav);
                    this.ReadConfiguration(propNav, propModel);

                    if (!propDict.ContainsKey(propModel.UID))
                        propDict.Add(propModel.UID, propModel);
                }

                return propDict;
            }
            return null;
        }

        /// <summary>
        /// Same shape as ReadPropertyModels, but also reads each item's indexed XValues.
        /// </summary>
        private Dictionary<string, ComosListItemModel> ReadListItemModels(XPathNodeIterator items)
        {
            if (items != null && items.Count > 0)
            {
                Dictionary<string, ComosListItemModel> listItemDict = new Dictionary<string, ComosListItemModel>();
                while (items.MoveNext())
                {
                    XPathNavigator listItemNav = items.Current;
                    ComosListItemModel listItemModel = new ComosListItemModel(listItemNav);
                    this.ReadConfiguration(listItemNav, listItemModel);

                    XPathNodeIterator nodeIter = listItemNav.Select(XmlStrings.XPath.StandardXValue, XmlNSManager);
                    listItemModel.ReadInXValues(nodeIter);

                    if (!listItemDict.ContainsKey(listItemModel.UID))
                        listItemDict.Add(listItemModel.UID, listItemModel);
                }

                return listItemDict;
            }
            return null;
        }

        /// <summary>
        /// Same shape again for unit items; returns null when the group has none.
        /// </summary>
        private Dictionary<string, ComosUnitItemModel> ReadUnitItemModels(XPathNodeIterator items)
        {
            if (items != null && items.Count > 0)
            {
                Dictionary<string, ComosUnitItemModel> unitItemDict = new Dictionary<string, ComosUnitItemModel>();
                while (items.MoveNext())
                {
                    XPathNavigator unitItemNav = items.Current;
                    ComosUnitItemModel unitItemModel = new ComosUnitItemModel(unitItemNav);
                    this.ReadConfiguration(unitItemNav, unitItemModel);

                    if (!unitItemDict.ContainsKey(unitItemModel.UID))
                        unitItemDict.Add(unitItemModel.UID, unitItemModel);
                }

                return unitItemDict;
            }
            return null;
        }
        #endregion "Read in"

        /// <summary>
        /// Static and shared by all instances; the constructor sets it, and every Select in the
        /// read methods uses it.
        /// </summary>
        public static ComosXmlNamespaceManager XmlNSManager;

        #endregion "Private Methods"
    }
}
