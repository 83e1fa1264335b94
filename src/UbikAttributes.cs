/*
 * Holds string constants for four attributes in parallel form: IDs gives each one a GUID-shaped
 * identifier, Keys gives each one a name, and Values adds three more names. The class only
 * declares const values and has no methods or state.
 */
using System.Collections.Generic;

using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.CommonAccess;
using UBIK.SmartModelling.Common.Synchronizer;
using UBIK.Kernel;

namespace UBIK.SmartModelling.DataExchange
{
    public static class UbikAttributes
    { 

        public static class IDs
        {
            public const string COMOS_CLASS_ATTRIBUTE   = "658F5BE2-1AC6-4BE8-94CA-733041949890";
            public const string COMOS_SPEC_ATTRIBUTE    = "968C15F9-8C20-40F0-855F-F605923FDFD7";
            public const string COMOS_LIST_ATTRIBUTE    = "E2EF7C09-06AC-4756-9F1D-77EC4A5253EF";
            public const string COMOS_LISTITEM_ATTRIBUTE = "D23748BE-B800-4675-8850-E5905D895323";
        }

        /// <summary>
        /// Each key's text equals a field name in IDs. For example, Keys.Property is
        /// "COMOS_SPEC_ATTRIBUTE", the name of IDs.COMOS_SPEC_ATTRIBUTE, not "Property".
        /// </summary>
        public static class Keys
        {
            public const string Class = "COMOS_CLASS_ATTRIBUTE";
            public const string Property = "COMOS_SPEC_ATTRIBUTE";
            public const string List = "COMOS_LIST_ATTRIBUTE";
            public const string ListItem = "COMOS_LISTITEM_ATTRIBUTE";
        }

        public static class Values
        {
            public const string Classifications = "Classifications";
            public const string TemplateUID = "TemplateUID";
            public const string ComosUID = "ComosUID";
        }
    }
}
