/*
 * Groups fixed string codes into nested static classes: control type names, link, range and
 * sync-method codes, and one-letter data type codes. All are const, so their values are compiled
 * into any calling assembly, and changing one requires rebuilding those callers.
 */
namespace UBIK.SmartModelling.DataExchange
{
    public static class ComosStrings
    {
        public static class ControlTypes
        {
            public const string Edit = "ComosSUIEdit.SUIEdit";
            public const string Date = "ComosSUIDate.SUIDate";
            public const string Check = "ComosSUICheck.SUICheck";
            public const string Link = "ComosSUILink.SUILink";
            public const string FileOpen = "ComosSUIFOpen.SUIFOpen";
            public const string MemoAscii = "ComosSUIMemo.SUIMemo";
            public const string MemoRtf = "ComosSUIRtf.SUIRtf";
        }

        /// <summary>
        /// The codes are numeric text, so a match must compare against "10" or "20" as strings, not
        /// against integers.
        /// </summary>
        public static class LinkTypes
        {
            public const string Reference = "10";
            public const string Relation = "20";
        }

        public static class RangeTypes
        {
            public const string MinValueMax = "1";
            public const string MinMax = "2";
        }

        public static class SyncMethod
        {
            public const string Undefined = "0";
            public const string Master = "10";
            public const string Client = "20";
            public const string Timestamp = "30";
        }

        public static class Types
        {
            public const string String = "C";
            public const string Numeric = "N";
            public const string Alphanumeric = "A";
            public const string Date = "D";
        }
    }
}
