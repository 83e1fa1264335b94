/*
 * Holds models built from XML elements, plus small helpers for the data exchange code.
 * ComosModelBase takes its UID from the element, and ReadInConfiguration fills three string
 * tables: Globals and Settings as flat name/value maps, and Localizations keyed by two-letter
 * language code. The other model properties are lookups into those tables through
 * Utilities.GetFromDictionary, so they return null until ReadInConfiguration has run.
 * ComosPropertyModel turns the lookups into control-type tests and a typed default value, and
 * ComosXmlNamespaceManager registers the prefixes that XPath queries over this XML use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using UBIK.SmartModelling.Common.Models;
using System.Globalization;

namespace UBIK.SmartModelling.DataExchange
{
    /// <summary>
    /// Base for models built from one XML element: the constructor takes only the UID attribute,
    /// and everything else comes from the globals, settings and localization nodes passed to
    /// ReadInConfiguration.
    /// </summary>
    public abstract class ComosModelBase
    {
        public string UID { get; set; }

        /// <summary>
        /// Child element name to text value from the globals node; the value under the Name element
        /// is stored after character replacement.
        /// </summary>
        public Dictionary<string, string> Globals = new Dictionary<string, string>();
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
        /// <summary>
        /// Outer key is a two-letter ISO language code derived from the LCID attribute, and the
        /// inner map is child element name to text.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Localizations = new Dictionary<string, Dictionary<string, string>>();

        public ComosModelBase(string uid)
        {
            UID = uid;
        }

        /// <summary>
        /// With a null navigator UID stays null; an element lacking the attribute gives an empty
        /// string, because GetAttribute returns "" for a missing attribute.
        /// </summary>
        public ComosModelBase(XPathNavigator comosBase)
        {
            if (comosBase != null)
            {
                UID = comosBase.GetAttribute(XmlStrings.Attributes.UID, "");
            }
        }

        /// <summary>
        /// Only the first node of globals and of settings is read (one MoveNext each), while every
        /// node of localizations is read. Each node's direct child elements become entries keyed by
        /// element name. Dictionary.Add throws ArgumentException on a repeated child name, and
        /// calling this twice on the same model throws for the same reason. The iterators passed in
        /// are left advanced.
        /// </summary>
        public virtual void ReadInConfiguration(XPathNodeIterator globals, XPathNodeIterator localizations, XPathNodeIterator settings)
        {
            if (globals != null && globals.MoveNext() && globals.Current != null && globals.Current.HasChildren)
            {
                // "*" selects element children only, so text directly inside the node and its
                // attributes are ignored.
                XPathNodeIterator globalEnumer = globals.Current.Select("*");

                if (globalEnumer != null && globalEnumer.Count > 0)
                {
                    while (globalEnumer.MoveNext())
                    {
                        string value = globalEnumer.Current.Value;

                        // Example: a Name value of "Tank/1.A" is stored as "Tank_1_A", so the Name
                        // property returns the replaced form.
                        if (globalEnumer.Current.Name.Equals(XmlStrings.Globals.Name))
                        {
                            value = ComosModelBase.AdaptToUbikNamingRules(value);
                        }

                        Globals.Add(globalEnumer.Current.Name, value);
                    }
                }
            }

            if (settings != null && settings.MoveNext() && settings.Current != null && settings.Current.HasChildren)
            {
                var settingsEnumer = settings.Current.Select("*");

                if (settingsEnumer != null && settingsEnumer.Count > 0)
                {
                    while (settingsEnumer.MoveNext())
                    {
                        Settings.Add(settingsEnumer.Current.Name, settingsEnumer.Current.Value);
                    }
                }
            }

            // Count is computed on a clone of the iterator, so checking it here does not consume
            // the first node before the loop.
            if (localizations != null && localizations.Count > 0)
            {
                while (localizations.MoveNext())
                {
                    XPathNodeIterator localizationEnumer = localizations.Current.Select("*");

                    if (localizationEnumer != null && localizationEnumer.Count > 0)
                    {
                        Dictionary<string, string> localization = new Dictionary<string, string>();
                        string lcidString;
                        int lcid;

                        while (localizationEnumer.MoveNext())
                        {
                            localization.Add(localizationEnumer.Current.Name, localizationEnumer.Current.Value);
                        }

                        // The LCID attribute is read from the localization node itself, not from
                        // its children.
                        lcidString = localizations.Current.GetAttribute(XmlStrings.Attributes.LCID, "");

                        // A missing or non-numeric LCID drops the whole localization silently,
                        // while a number that is no known culture makes the CultureInfo
                        // constructor throw. Example: LCID 1031 gives key "de" and 1033 gives
                        // "en"; two nodes that map to the same language throw on Add.
                        if (int.TryParse(lcidString, out lcid))
                        {
                            var culture = new CultureInfo(lcid);

                            Localizations.Add(culture.TwoLetterISOLanguageName, localization);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each of the six characters \ / . ? ! &amp; with an underscore and returns null
        /// unchanged.
        /// </summary>
        private static string AdaptToUbikNamingRules(string str)
        {
            string realString = str;

            if (realString != null)
            {
                realString = realString.Replace('\\', '_');
                realString = realString.Replace('/', '_');
                realString = realString.Replace('.', '_');
                realString = realString.Replace('?', '_');
                realString = realString.Replace('!', '_');
                realString = realString.Replace('&', '_');
            }

            return realString;
        }

        /// <summary>
        /// langKey must be a two-letter ISO code as built in ReadInConfiguration, such as "en"; an
        /// unknown language or a localization without a description entry gives null.
        /// </summary>
        public virtual string GetInternationalDescription(string langKey)
        {
            Dictionary<string, string> localizations;

            if (Localizations != null && Localizations.TryGetValue(langKey, out localizations))
            {
                return Utilities.GetFromDictionary(localizations, XmlStrings.Localization.Description);
            }

            return null;
        }

        public string SystemFullName
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.SystemFullName);
            }
        }

        public string Name
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Name);
            }
        }
    }

    /// <summary>
    /// Plain holder filled by ComosPropertyModel.DefaultValues.
    /// </summary>
    public class DefaultValue<T>
    {
        public T Value { get; set; }
        public T MinValue { get; set; }
        public T MaxValue { get; set; }
    }

    /// <summary>
    /// Reads property metadata from Globals and Settings; the Is* flags classify it by comparing
    /// Type and ControlType with fixed strings, case-sensitively.
    /// </summary>
    public class ComosPropertyModel : ComosModelBase
    {
        public ComosPropertyModel(string uid) : base(uid)
        {
        }

        public ComosPropertyModel(XPathNavigator comosClass) : base(comosClass)
        {
        }

        /// <summary>
        /// Unlike UID, which comes from the element's attribute, this reads the UID child of the
        /// globals node, so the two can differ.
        /// </summary>
        public string BaseUID
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.UID);
            }
        }

        public string ControlType
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.ControlType);
            }
        }

        public string Type
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Type);
            }
        }

        public string RangeType
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.RangeType);
            }
        }

        public string Format
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Format);
            }
        }

        /// <summary>
        /// Missing or non-integer text gives 0, so 0 cannot be told apart from an absent length.
        /// </summary>
        public int Length
        {
            get
            {
                int length;

                if (int.TryParse(Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Length), out length))
                    return length;
                else
                    return 0;
            }
        }

        public string Unit
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Unit);
            }
        }

        public string Tab
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Tab);
            }
        }

        public string StdTable
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.StandardTable);
            }
        }

        public string DefaultValue
        {
            get
            {
                return Utilities.GetFromDictionary(Globals, XmlStrings.Globals.Value);
            }
        }

        /// <summary>
        /// This and the next three properties read from Settings rather than Globals.
        /// </summary>
        public string LinkTarget
        {
            get
            {
                return Utilities.GetFromDictionary(Settings, XmlStrings.Settings.LinkTarget);
            }
        }

        public string MultiLanguage
        {
            get
            {
                return Utilities.GetFromDictionary(Settings, XmlStrings.Settings.MultiLanguage);
            }
        }

        public string LinkType
        {
            get
            {
                return Utilities.GetFromDictionary(Settings, XmlStrings.Settings.LinkType);
            }
        }

        public string SyncMethod
        {
            get
            {
                return Utilities.GetFromDictionary(Settings, XmlStrings.Settings.SyncMethod);
            }
        }

        /// <summary>
        /// Both strings are checked as non-blank first so Equals is never called on null; Type "A"
        /// or "C" counts only together with the edit control.
        /// </summary>
        public bool IsAlphanumeric
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Type) && !String.IsNullOrWhiteSpace(ControlType))
                    return (Type.Equals("A") 
                        || Type.Equals("C"))
                        && ControlType.Equals("ComosSUIEdit.SUIEdit");
                else
                    return false;
            }
        }

        /// <summary>
        /// Same edit control as IsAlphanumeric but Type "N", so the two never both hold for one
        /// model.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Type) && !String.IsNullOrWhiteSpace(ControlType))
                    return Type.Equals("N") && ControlType.Equals("ComosSUIEdit.SUIEdit");
                else
                    return false;
            }
        }

        /// <summary>
        /// A range needs both a non-blank RangeType and IsNumeric; a RangeType on a non-numeric
        /// property is ignored.
        /// </summary>
        public bool IsRange
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(RangeType) && this.IsNumeric)
                    return true;
                else
                    return false;
            }
        }

        public bool IsDate
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Type) && !String.IsNullOrWhiteSpace(ControlType))
                    return Type.Equals("D") && ControlType.Equals("ComosSUIDate.SUIDate");
                else
                    return false;
            }
        }

        /// <summary>
        /// Link, file selection, memo and checkbox are decided by ControlType alone, whatever Type
        /// holds.
        /// </summary>
        public bool IsLink
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ControlType))
                    return ControlType.Equals("ComosSUILink.SUILink");
                else
                    return false;
            }
        }

        public bool IsFileSelection
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ControlType))
                    return ControlType.Equals("ComosSUIFOpen.SUIFOpen");
                else
                    return false;
            }
        }

        public bool IsMemo
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ControlType))
                    return ControlType.Equals("ComosSUIMemo.SUIMemo")
                        || ControlType.Equals("ComosSUIRtf.SUIRtf");
                else
                    return false;
            }
        }

        public bool IsCheckbox
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ControlType))
                    return ControlType.Equals("ComosSUICheck.SUICheck");
                else
                    return false;
            }
        }

        /// <summary>
        /// Only the exact texts "1" and "True" count; "true" or "yes" give false because string
        /// Equals is ordinal and case-sensitive.
        /// </summary>
        public bool IsMultiLanguage
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(MultiLanguage))
                    return Utilities.GetFromDictionary(Settings, XmlStrings.Settings.MultiLanguage).Equals("1") ||
                        Utilities.GetFromDictionary(Settings, XmlStrings.Settings.MultiLanguage).Equals("True");
                else
                    return false;
            }
        }

        /// <summary>
        /// Reads the Value, ValueMin and ValueMax globals, all stored as strings, and casts each to
        /// T; with T as string a missing entry becomes null.
        /// </summary>
        public DefaultValue<T> DefaultValues<T>()
        {
            object value = this.DefaultValue;
            object min = Utilities.GetFromDictionary(Globals, XmlStrings.Globals.ValueMin);
            object max = Utilities.GetFromDictionary(Globals, XmlStrings.Globals.ValueMax);

            DefaultValue<T> val = new DefaultValue<T>();

            val.Value = (T) value;
            val.MinValue = (T) min;
            val.MaxValue = (T) max;
            return val;
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Returns null both for a null dictionary and for a missing key, so callers cannot tell
        /// those two cases apart.
        /// </summary>
        public static string GetFromDictionary(Dictionary<string, string> dict, string key)
        {
            if (dict != null)
            {
                string str;

                if (dict.TryGetValue(key, out str))
                    return str;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when xsdObject is a T; a null xsdObject fails the is test and gives
        /// false with typedXsdObject left at default(T).
        /// </summary>
        public static bool TryParseXsdObject<T>(System.Xml.Schema.XmlSchemaObject xsdObject, out T typedXsdObject)
        {
            typedXsdObject = default(T);

            if (xsdObject is T)
            {
                // Casting through object lets the compiler accept the conversion for an
                // unconstrained T.
                typedXsdObject = (T)(object)xsdObject;
                return typedXsdObject != null;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Links a model read from XML with the smart model built for it; both fields are public and
    /// can be reassigned.
    /// </summary>
    public class ComosSmartModelPair
    {
        public SMObject SmartModel;
        public ComosModelBase ComosModel;

        public ComosSmartModelPair(ComosModelBase comosModel, SMObject smartModel)
        {
            ComosModel = comosModel;
            SmartModel = smartModel;
        }
    }

    /// <summary>
    /// Registers the local, ubik, comos and xml prefixes so XPath expressions evaluated with this
    /// manager can use them.
    /// </summary>
    public class ComosXmlNamespaceManager : System.Xml.XmlNamespaceManager
    {
        public ComosXmlNamespaceManager(System.Xml.XmlNameTable nameTable)
            : base(nameTable)
        {
            this.AddNamespace("local", "http://www.fentalin.com/xs/local");
            this.AddNamespace("ubik", "http://www.fentalin.com/xs/ubik");
            this.AddNamespace("comos", "http://www.fentalin.com/xs/comos");
            this.AddNamespace("xml", "http://www.w3.org/XML/1998/namespace");
        }

        /// <summary>
        /// Reports, as the default namespace, the same URI that is bound to the local prefix.
        /// </summary>
        public override string DefaultNamespace
        {
            get { return "http://www.fentalin.com/xs/local"; }
        }
    }
}
