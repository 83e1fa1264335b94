/*
 * Collects XML attribute names, XPath expressions, element names and language codes into nested
 * static classes. Unlike the const groups in the other classes, these are static string fields, so
 * callers read them at run time instead of having them compiled in. XML names are case-sensitive,
 * so each value must match the document's spelling exactly.
 */
namespace UBIK.SmartModelling.DataExchange
{
    public static class XmlStrings
    {
        /// <summary>
        /// These attribute names are lowercase, so "uid" here and Globals.UID "Uid" match different
        /// names.
        /// </summary>
        public static class Attributes
        {
            public static string UID = "uid";
            public static string Index = "idx";
            public static string LCID = "lcid";
        }

        /// <summary>
        /// Expressions that start with // match elements at any depth from the document root. The
        /// rest are relative and match only paths below the node they are evaluated against, so
        /// Element selects the Element children of an Elements child of that node.
        /// </summary>
        public static class XPath
        {
            public static string Object = "//Object";
            public static string Element = "Elements/Element";

            public static string StandardTable = "//StandardTable";
            public static string StandardValue = "StandardValues/StandardValue";
            public static string StandardXValue = "XValues/XValue";

            public static string UnitGroup = "//UnitGroup";
            public static string UnitItem = "UnitItems/UnitItem";

            public static string Globals = "Globals";

            public static string Settings = "Settings";

            public static string Localization = "Localizations/Localization";
        }

        public static class Localization
        {
            public static string Description = "Description";
            public static string Value = "Value";
        }

        /// <summary>
        /// XML snippets.
        /// </summary>
        public static class Globals
        {
            public static string SystemFullName = "SystemFullName";
            public static string UID = "Uid";
            public static string Name = "Name";
            public static string Class = "Class";
            public static string UserClassification = "UserClass";
            public static string FunctionalClassification = "FuncClass";
            public static string HierarchyClassification = "HierClass";
            public static string Label = "Label";
            public static string Inheritance = "InheritOwner";

            public static string ControlType = "ControlType";
            public static string Type = "Type";
            public static string RangeType = "RangeType";
            public static string Format = "Format";
            public static string Length = "Length";
            public static string Value = "Value";
            public static string ValueMin = "ValueMin";
            public static string ValueMax = "ValueMax";
            public static string Tab = "Tab";
            public static string StandardTable = "StdTable";
            public static string Unit = "Unit";
            public static string Factor = "Factor";
            public static string AddTerm = "AddTerm";
            public static string QuantitySymbol = "QuantitySymbol";
            public static string Symbol = "Symbol";

            public static string SIUnit = "SIUnit";
            public static string IsSIUnit = "IsSIUnit";
        }

        /// <summary>
        /// These are setting names kept apart from Globals. SyncMethod and LinkType share names
        /// with ComosStrings.SyncMethod and ComosStrings.LinkTypes, but those classes hold code
        /// values rather than names.
        /// </summary>
        public static class Settings
        {
            public static string SyncMethod = "SyncMethod";
            public static string LinkTarget = "LinkTarget";
            public static string LinkType = "LinkType";
            public static string MultiLanguage = "MultiLanguage";
        }

        /// <summary>
        /// These are two-letter lowercase codes in the form of ISO 639-1 language codes.
        /// </summary>
        public static class Languages
        {
            public static string German = "de";
            public static string English = "en";
        }
    }
}
