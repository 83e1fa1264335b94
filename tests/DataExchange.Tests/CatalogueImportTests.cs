/*
 * Tests the catalogue importer end to end. Each test builds a small catalogue with Catalogue's
 * helpers, imports it into a Situation and finds models by type and name, so each name looked up
 * must occur once for its type. The tests cover linked classes, properties, standard tables and
 * unit groups, as well as reading one property node directly. They also cover the rules for types,
 * syncing, naming, number parsing, inheritance, reference links and repeated uids. The only test
 * that changes CultureInfo.CurrentCulture restores it in finally.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.SmartModels.Models.Proxy;
using Xunit;
using static UBIK.SmartModelling.DataExchange.Tests.Catalogue;

namespace UBIK.SmartModelling.DataExchange.Tests
{
    public class CatalogueImportTests
    {
        /// <summary>
        /// The proxy property is matched by its meta property's name, not its own name, and Single
        /// throws unless exactly one matches.
        /// </summary>
        private static SMMetaProxyProperty ProxyPropertyOf(Situation situation, string name)
        {
            return situation.AllModels.OfType<SMMetaProxyProperty>().Single(model => model.MetaProperty.Name == name);
        }

        [Fact]
        public void ImportsLinkedModelsFromCatalogue()
        {
            // Equipment (C1) has a tabbed Tag and a Material tied to table L1. Pump (C2) inherits
            // C1, has Power in unit U1 and has Motor, a reference link to C1.
            Situation situation = Build(
                Class("C1", "<Name>Equipment</Name>",
                    Property("P1", Edit("Tag", "A") + "<Tab>General</Tab><Length>40</Length>")
                    + Property("P2", Edit("Material", "A") + "<StdTable>L1</StdTable>"),
                    Localization(1033, "Equipment") + Localization(1031, "Ausrüstung"))
                + Class("C2", "<Name>Pump</Name><InheritOwner>C1</InheritOwner>",
                    Property("P3", Edit("Power", "N") + "<Unit>U1</Unit>")
                    + Property("P4", "<Name>Motor</Name><ControlType>ComosSUILink.SUILink</ControlType>", "<SyncMethod>30</SyncMethod><LinkType>10</LinkType><LinkTarget>C1</LinkTarget>"))
                + "<StandardTable uid=\"L1\"><Globals><Name>Materials</Name><Type>A</Type></Globals><StandardValues><StandardValue uid=\"V1\"><Globals><Name>SS</Name></Globals><XValues><XValue idx=\"1\">Stainless steel</XValue></XValues></StandardValue></StandardValues></StandardTable>"
                + "<UnitGroup uid=\"G1\"><Globals><Name>Power</Name><QuantitySymbol>P</QuantitySymbol></Globals><UnitItems><UnitItem uid=\"U1\"><Globals><Name>Kilowatt</Name><Symbol>kW</Symbol><Factor>1000</Factor><AddTerm>5</AddTerm></Globals></UnitItem></UnitItems></UnitGroup>");

            SMMetaClass equipment = Named<SMMetaClass>(situation, "Equipment");
            SMMetaClass pump = Named<SMMetaClass>(situation, "Pump");
            // A class without InheritOwner gets the system base class as parent, and an inheriting
            // class gets its owner's class.
            Assert.Equal("NAMEDBASECLASS", equipment.Parent.Name);
            Assert.Same(equipment, pump.Parent);
            Assert.Equal("Equipment", equipment.Description);
            // Localizations are keyed by language name, so lcid 1031 is found under "de".
            Assert.Equal("Ausrüstung", equipment.DescriptionsByLanguage["de"]);

            // Each class gets a proxy named PROXY_ plus its name, with the catalogue uid as
            // ExternalID, and proxy parents follow class inheritance.
            SMMetaProxy equipmentProxy = Named<SMMetaProxy>(situation, "PROXY_Equipment");
            Assert.Equal("C1", equipmentProxy.ExternalID);
            Assert.Same(equipment, equipmentProxy.MetaClass);
            Assert.Same(equipmentProxy, Named<SMMetaProxy>(situation, "PROXY_Pump").Parent);
            // ComosUID is the external primary key. A property name joins Tab and Name with an
            // underscore, so Tag under General becomes General_Tag, keeping P1 as its
            // ExternalPropertyID.
            Assert.True(ProxyPropertyOf(situation, "ComosUID").IsExternalPrimaryKey);
            Assert.Equal("P1", ProxyPropertyOf(situation, "General_Tag").ExternalPropertyID);
            // The proxy lists only the catalogue's own properties in document order, while the
            // class below also links ComosUID first.
            Assert.Equal(new[] { "General_Tag", "Material" }, equipmentProxy.MetaProxyProperties.Select(property => property.MetaProperty.Name));

            Assert.Equal(new[] { "ComosUID", "General_Tag", "Material" }, equipment.MetaProperties.Select(link => link.MetaProperty.Name));
            // Pump links just its own two properties, with no ComosUID and nothing repeated from
            // Equipment.
            Assert.Equal(new[] { "Power", "Motor" }, pump.MetaProperties.Select(link => link.MetaProperty.Name));
            // Length 40 becomes StringLen. StdTable L1 ties Material to the Materials list, and
            // Unit U1 ties Power to Kilowatt. LinkTarget C1 gives Motor the Equipment class's id.
            Assert.Equal(40, Named<SMMetaProperty>(situation, "General_Tag").StringLen);
            SMSelectiveList materials = Named<SMSelectiveList>(situation, "Materials");
            Assert.Same(materials, Named<SMMetaProperty>(situation, "Material").SelectiveList);
            SMUnitItem kilowatt = Named<SMUnitItem>(situation, "Kilowatt");
            Assert.Same(kilowatt, Named<SMMetaProperty>(situation, "Power").UnitItem);
            Assert.Equal(equipment.UBIKID, Named<SMMetaProperty>(situation, "Motor").ReferenceUID);

            // The standard value takes its text from XValue idx 1, and Factor 1000 with AddTerm 5
            // becomes Factor 1000 and Offset 5.
            SMSelectiveItem stainless = Assert.Single(materials.SelectiveItems);
            Assert.Equal("Stainless steel", stainless.Value);
            Assert.Same(materials, stainless.SelectiveList);
            Assert.Same(kilowatt, Assert.Single(Named<SMUnit>(situation, "Power").UnitItems));
            Assert.Equal(1000, kilowatt.Factor);
            Assert.Equal(5, kilowatt.Offset);

            // Two Name elements in one Globals make the build throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Build(Class("C3", "<Name>Twice</Name><Name>Again</Name>")));
        }

        [Fact]
        public void ReadsModelConfigurationFromNode()
        {
            // The name holds \ / . ? ! and & (written &amp; in XML), and each of these becomes an
            // underscore: a\b/c.d?e!f&g gives a_b_c_d_e_f_g.
            XPathNavigator node = new XPathDocument(XmlReader.Create(new System.IO.StringReader(
                "<Element uid=\"P1\"><Globals><Name>a\\b/c.d?e!f&amp;g</Name><SystemFullName>x.y</SystemFullName><Value>5</Value><ValueMin>1</ValueMin><ValueMax>9</ValueMax></Globals>"
                + "<Settings><SyncMethod>10</SyncMethod></Settings><Localizations>" + Localization(1031, "Pumpe") + Localization(1033, "Pump") + "</Localizations></Element>")))
                .CreateNavigator().SelectSingleNode("Element");
            ComosPropertyModel model = new ComosPropertyModel(node);

            // Globals, the Localization nodes and Settings are handed over as separate selections
            // of the same Element.
            model.ReadInConfiguration(node.Select("Globals"), node.Select("Localizations/Localization"), node.Select("Settings"));

            Assert.Equal("P1", model.UID);
            Assert.Equal("a_b_c_d_e_f_g", model.Name);
            Assert.Equal("x.y", model.SystemFullName);
            Assert.Equal("10", model.SyncMethod);
            // Lcid 1031 answers "de" and 1033 answers "en", while a language with no Localization
            // gives null.
            Assert.Equal("Pumpe", model.GetInternationalDescription("de"));
            Assert.Equal("Pump", model.GetInternationalDescription("en"));
            Assert.Null(model.GetInternationalDescription("fr"));
            // Value, ValueMin and ValueMax come back as the default, minimum and maximum strings.
            DefaultValue<string> defaults = model.DefaultValues<string>();
            Assert.Equal(new[] { "5", "1", "9" }, new[] { defaults.Value, defaults.MinValue, defaults.MaxValue });

            XmlSchemaElement element;
            // An XmlSchemaElement parses, while another schema object gives false and leaves the
            // out value null.
            Assert.True(Utilities.TryParseXsdObject(new XmlSchemaElement(), out element));
            Assert.False(Utilities.TryParseXsdObject(new XmlSchemaAttribute(), out element));
            Assert.Null(element);
        }

        [Fact]
        public void PropertyKindAndListTypeCodeGiveTheType()
        {
            // There is one property per control or type code. P10 is an edit with type code D,
            // which gives Unknown, whereas D with a date control gives DateTime.
            Situation situation = Build(Class("C1", "<Name>Kinds</Name>",
                Property("P1", Edit("Text", "A"))
                + Property("P2", Edit("Chars", "C"))
                + Property("P3", Edit("Number", "N"))
                + Property("P4", "<Name>Date</Name><Type>D</Type><ControlType>ComosSUIDate.SUIDate</ControlType>")
                + Property("P5", "<Name>File</Name><ControlType>ComosSUIFOpen.SUIFOpen</ControlType>")
                + Property("P6", "<Name>Link</Name><ControlType>ComosSUILink.SUILink</ControlType>")
                + Property("P7", "<Name>Check</Name><ControlType>ComosSUICheck.SUICheck</ControlType>")
                + Property("P8", "<Name>Memo</Name><ControlType>ComosSUIMemo.SUIMemo</ControlType><Length>200</Length>")
                + Property("P9", "<Name>Rtf</Name><ControlType>ComosSUIRtf.SUIRtf</ControlType>")
                + Property("P10", Edit("Other", "D")))
                + "<StandardTable uid=\"L1\"><Globals><Name>A</Name><Type>A</Type></Globals></StandardTable>"
                + "<StandardTable uid=\"L2\"><Globals><Name>C</Name><Type>C</Type></Globals></StandardTable>"
                + "<StandardTable uid=\"L3\"><Globals><Name>N</Name><Type>N</Type></Globals></StandardTable>"
                + "<StandardTable uid=\"L4\"><Globals><Name>X</Name><Type>X</Type></Globals></StandardTable>");

            // Edit types A and C give String and N gives Double. Date, file, link and check
            // controls give DateTime, FileSelection, Link and Boolean whatever their Type, and
            // memo and rtf give String.
            Assert.Equal(
                new[] { PropertyTypes.String, PropertyTypes.String, PropertyTypes.Double, PropertyTypes.DateTime, PropertyTypes.FileSelection, PropertyTypes.Link, PropertyTypes.Boolean, PropertyTypes.String, PropertyTypes.String, PropertyTypes.Unknown },
                new[] { "Text", "Chars", "Number", "Date", "File", "Link", "Check", "Memo", "Rtf", "Other" }.Select(name => Named<SMMetaProperty>(situation, name).PropertyType));
            Assert.Equal(200, Named<SMMetaProperty>(situation, "Memo").StringLen);
            // Table type codes map as edit codes do, and an unknown code X gives Unknown; the
            // lists come out in document order.
            Assert.Equal(
                new[] { PropertyTypes.String, PropertyTypes.String, PropertyTypes.Double, PropertyTypes.Unknown },
                situation.AllModels.OfType<SMSelectiveList>().Select(list => list.PropertyType));
        }

        [Fact]
        public void SyncMethodGivesImportAndExport()
        {
            Situation situation = Build(Class("C1", "<Name>Sync</Name>",
                Property("P1", Edit("Master", "A"), "<SyncMethod>10</SyncMethod>")
                + Property("P2", Edit("Client", "A"), "<SyncMethod>20</SyncMethod>")
                + Property("P3", Edit("Timestamp", "A"), "<SyncMethod>30</SyncMethod>")
                + Property("P4", Edit("Undefined", "A"), "<SyncMethod>0</SyncMethod>")
                + Property("P5", Edit("Unset", "A"), "")));

            // SyncMethod 10 gives import only, 20 export only and 30 both. A value of 0, or no
            // SyncMethod at all, gives neither.
            Assert.Equal(
                new[] { (true, false), (false, true), (true, true), (false, false), (false, false) },
                new[] { "Master", "Client", "Timestamp", "Undefined", "Unset" }.Select(name => (ProxyPropertyOf(situation, name).Import, ProxyPropertyOf(situation, name).Export)));
        }

        [Fact]
        public void PropertyNameJoinsTabAndNameUnderNamingRules()
        {
            Situation situation = Build(Class("C1", "<Name>Naming</Name>",
                Property("P1", Edit("a\\b/c.d?e!f&amp;g", "A") + "<Tab>Process</Tab>")
                + Property("P2", Edit("Plain", "A"))));

            // Tab becomes the Category and prefixes the cleaned name, while without Tab the name
            // is kept and Category is null.
            Assert.Equal("Process", Named<SMMetaProperty>(situation, "Process_a_b_c_d_e_f_g").Category);
            Assert.Null(Named<SMMetaProperty>(situation, "Plain").Category);
        }

        [Fact]
        public void UnparsedUnitTextKeepsDefaultsAndListValueComesFromIndexOne()
        {
            // In de-DE the dot is a group separator, yet "2.5" still yields 2.5, so unit numbers
            // are not parsed with the current culture. The finally block restores the culture even
            // if Build throws.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Situation situation;
            try
            {
                situation = Build(
                    "<UnitGroup uid=\"G1\"><Globals><Name>Temperature</Name></Globals><UnitItems>"
                    + "<UnitItem uid=\"U1\"><Globals><Name>Kelvin</Name><Factor>2.5</Factor><AddTerm>-273.15</AddTerm></Globals></UnitItem>"
                    + "<UnitItem uid=\"U2\"><Globals><Name>Odd</Name><Factor>x</Factor><AddTerm>y</AddTerm></Globals></UnitItem></UnitItems></UnitGroup>"
                    + "<StandardTable uid=\"L1\"><Globals><Name>List</Name><Type>A</Type></Globals><StandardValues>"
                    + "<StandardValue uid=\"V1\"><Globals><Name>One</Name></Globals><XValues><XValue idx=\"2\">two</XValue><XValue idx=\"1\">one</XValue></XValues></StandardValue>"
                    + "<StandardValue uid=\"V2\"><Globals><Name>None</Name></Globals><XValues><XValue idx=\"0\">zero</XValue></XValues></StandardValue></StandardValues></StandardTable>");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal((2.5, -273.15), (Named<SMUnitItem>(situation, "Kelvin").Factor, Named<SMUnitItem>(situation, "Kelvin").Offset));
            // A Factor or AddTerm that does not parse leaves Factor 1 and Offset 0.
            Assert.Equal((1.0, 0.0), (Named<SMUnitItem>(situation, "Odd").Factor, Named<SMUnitItem>(situation, "Odd").Offset));
            // The value comes from idx 1 even when that XValue is not first, and a value without
            // idx 1 is null.
            Assert.Equal("one", Named<SMSelectiveItem>(situation, "One").Value);
            Assert.Null(Named<SMSelectiveItem>(situation, "None").Value);
        }

        [Fact]
        public void ParentsFollowInheritance()
        {
            // Child precedes Root in the document, yet it still finds its parent. Orphan's owner
            // C9 is no class here, so Orphan gets a null parent instead of the base class.
            Situation situation = Build(
                Class("C2", "<Name>Child</Name><InheritOwner>C1</InheritOwner>")
                + Class("C1", "<Name>Root</Name>")
                + Class("C3", "<Name>Orphan</Name><InheritOwner>C9</InheritOwner>"));

            SMMetaClass root = Named<SMMetaClass>(situation, "Root");
            // Root's parent is NAMEDBASECLASS, flagged IsSystemObject, but PROXY_Root has no
            // parent proxy.
            Assert.True(root.Parent.IsSystemObject);
            Assert.Same(root.Parent, Named<SMMetaClass>(situation, "NAMEDBASECLASS"));
            Assert.Same(root, Named<SMMetaClass>(situation, "Child").Parent);
            Assert.Null(Named<SMMetaClass>(situation, "Orphan").Parent);
            Assert.Same(Named<SMMetaProxy>(situation, "PROXY_Root"), Named<SMMetaProxy>(situation, "PROXY_Child").Parent);
            Assert.Null(Named<SMMetaProxy>(situation, "PROXY_Root").Parent);
            // Only Root, the one class without InheritOwner, gets a meta property link; Orphan
            // gets none even though its owner is not found.
            Assert.Equal(new[] { "Root" }, situation.AllModels.OfType<SMMetaClass2MetaProperty>().Select(link => link.MetaClass.Name));
        }

        [Fact]
        public void OnlyReferenceLinksSetTheirTarget()
        {
            Situation situation = Build(
                Class("C1", "<Name>Target</Name>")
                + Class("C2", "<Name>Source</Name>",
                    Property("P1", "<Name>Reference</Name><ControlType>ComosSUILink.SUILink</ControlType>", "<SyncMethod>0</SyncMethod><LinkType>10</LinkType><LinkTarget>C1</LinkTarget>")
                    + Property("P2", "<Name>Relation</Name><ControlType>ComosSUILink.SUILink</ControlType>", "<SyncMethod>0</SyncMethod><LinkType>20</LinkType><LinkTarget>C1</LinkTarget>")));

            // LinkType 10 sets ReferenceUID, ReferenceName and the proxy's
            // ReferenceTargetMetaProxy to the target, while LinkType 20 leaves them empty, null
            // and null.
            SMMetaProperty reference = Named<SMMetaProperty>(situation, "Reference");
            Assert.Equal((Named<SMMetaClass>(situation, "Target").UBIKID, "Target"), (reference.ReferenceUID, reference.ReferenceName));
            Assert.Same(Named<SMMetaProxy>(situation, "PROXY_Target"), ProxyPropertyOf(situation, "Reference").ReferenceTargetMetaProxy);
            SMMetaProperty relation = Named<SMMetaProperty>(situation, "Relation");
            Assert.Equal((Guid.Empty, null), (relation.ReferenceUID, relation.ReferenceName));
            Assert.Null(ProxyPropertyOf(situation, "Relation").ReferenceTargetMetaProxy);
        }

        [Fact]
        public void RepeatedUidKeepsTheFirst()
        {
            // Two classes share uid C1, and only the first is kept, listed before the base class.
            Situation situation = Build(Class("C1", "<Name>First</Name>") + Class("C1", "<Name>Second</Name>"));

            Assert.Equal(new[] { "First", "NAMEDBASECLASS" }, situation.AllModels.OfType<SMMetaClass>().Select(model => model.Name));
        }
    }
}
