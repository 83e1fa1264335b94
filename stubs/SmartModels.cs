// Stand-in for the host platform's smart-model library (its model types), which can't be had here.
// Only the members that the importers and the example call, written from those callers.
using System;
using System.Collections.Generic;

namespace UBIK.SmartModelling.Common.Models
{
    /// <summary>
    /// A set of smart models handed between importer, merger and kernel.
    /// </summary>
    public class Situation
    {
        public List<SMObject> AllModels { get; } = new List<SMObject>();
    }

    /// <summary>
    /// Types a meta property or a selective list can hold; String is 2.
    /// </summary>
    public enum PropertyTypes
    {
        Unknown = 0,
        Boolean = 1,
        String = 2,
        Double = 3,
        DateTime = 4,
        FileSelection = 5,
        Link = 6
    }

    /// <summary>
    /// Gives access to the smart model factory.
    /// </summary>
    public static class CommonAccess
    {
        public static global::UBIK.SmartModelling.Common.CommonAccess.SmartModelFactory SmartModelFactory { get; } = new global::UBIK.SmartModelling.Common.CommonAccess.SmartModelFactory();
    }

    /// <summary>
    /// Base of every smart model: its id, names and descriptions.
    /// </summary>
    public class SMObject
    {
        public Guid UBIKID { get; set; }
        public string Name { get; set; }
        public string Namespace { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> DescriptionsByLanguage { get; } = new Dictionary<string, string>();
        public bool IsSystemObject { get; set; }
        public bool AreDirectDependenciesSpecified { get; set; }
    }

    public class SMMetaClass : SMObject
    {
        public SMMetaClass Parent { get; set; }
        public List<SMMetaClass2MetaProperty> MetaProperties { get; } = new List<SMMetaClass2MetaProperty>();
        public List<SMInstance> Instances { get; } = new List<SMInstance>();
    }

    public class SMMetaProperty : SMObject
    {
        public PropertyTypes PropertyType { get; set; }
        public string Category { get; set; }
        public bool MultiLanguage { get; set; }
        public string FormatString { get; set; }
        public SMUnitItem UnitItem { get; set; }
        public int StringLen { get; set; }
        public SMSelectiveList SelectiveList { get; set; }
        public Guid ReferenceUID { get; set; }
        public string ReferenceName { get; set; }
    }

    /// <summary>
    /// Links a meta property to a meta class; it carries the meta property's name.
    /// </summary>
    public class SMMetaClass2MetaProperty : SMObject
    {
        public SMMetaClass MetaClass { get; set; }
        public SMMetaProperty MetaProperty { get; set; }
    }

    public class SMSelectiveList : SMObject
    {
        public PropertyTypes PropertyType { get; set; }
        public List<SMSelectiveItem> SelectiveItems { get; } = new List<SMSelectiveItem>();
    }

    public class SMSelectiveItem : SMObject
    {
        public string Value { get; set; }
        public SMSelectiveList SelectiveList { get; set; }
    }

    public class SMUnit : SMObject
    {
        public string QuantitySymbol { get; set; }
        public List<SMUnitItem> UnitItems { get; } = new List<SMUnitItem>();
    }

    public class SMUnitItem : SMObject
    {
        public double Factor { get; set; }
        public double Offset { get; set; }
        public string Symbol { get; set; }
        public SMUnit Unit { get; set; }
    }

    public class SMInstance : SMObject
    {
        public SMMetaClass MetaClass { get; set; }
        public List<SMProperty> Properties { get; } = new List<SMProperty>();
    }

    /// <summary>
    /// A value of an instance; it carries its meta property's name.
    /// </summary>
    public class SMProperty : SMObject
    {
        public SMMetaProperty MetaProperty { get; set; }
        public SMInstance Instance { get; set; }
        public string PropertyValue { get; set; }
    }
}

namespace UBIK.SmartModelling.Common.Models.ACM
{
    /// <summary>
    /// An object placed in a context's scope.
    /// </summary>
    public interface IScopedObject
    {
    }

    /// <summary>
    /// A scope of a context.
    /// </summary>
    public interface ISMContextScope
    {
    }

    /// <summary>
    /// A smart model that puts another one in scope; it is a smart model of its own.
    /// </summary>
    public class SMScopedObject<T> : SMObject, IScopedObject where T : SMObject
    {
        public T SMObject { get; set; }
    }

    public class SMScopedMetaClass : SMScopedObject<SMMetaClass>, ISMContextScope
    {
        public SMContext Context { get; set; }
        public List<SMScopedMetaProperty> ScopedProperties { get; } = new List<SMScopedMetaProperty>();
    }

    public class SMScopedMetaProperty : SMScopedObject<SMMetaProperty>
    {
        public SMScopedMetaClass ScopedMetaClass { get; set; }
    }

    public class SMScopedInstance : SMScopedObject<SMInstance>
    {
        public SMScopedMetaClass ScopedMetaClass { get; set; }
        public List<SMScopedInstance> Children { get; } = new List<SMScopedInstance>();
    }

    /// <summary>
    /// Connects two meta classes within a context.
    /// </summary>
    public class SMScopedConnection : SMObject
    {
        public SMMetaClass From { get; set; }
        public SMMetaClass To { get; set; }
        public SMContext Context { get; set; }
        public SMMetaProperty ReferenceProperty { get; set; }
    }

    public class SMApplication : SMObject
    {
        public List<SMContext> Contexts { get; } = new List<SMContext>();
    }

    public class SMContext : SMObject
    {
        public List<ISMContextScope> AllScopes { get; } = new List<ISMContextScope>();
        public List<SMScopedConnection> AllConnections { get; } = new List<SMScopedConnection>();
        public List<SMScopedMetaClass> RootScopes { get; } = new List<SMScopedMetaClass>();
        public List<SMScopedInstance> RootObjects { get; } = new List<SMScopedInstance>();
    }
}

namespace UBIK.SmartModelling.Common.SmartModels.Models.Proxy
{
    using UBIK.SmartModelling.Common.Models;

    /// <summary>
    /// Matches a meta class with a class of an external system.
    /// </summary>
    public class SMMetaProxy : SMObject
    {
        public SMMetaClass MetaClass { get; set; }
        public SMMetaProxy Parent { get; set; }
        public string ExternalID { get; set; }
        public List<SMMetaProxyProperty> MetaProxyProperties { get; } = new List<SMMetaProxyProperty>();

        /// <summary>
        /// Makes a proxy property of this proxy for the meta property; the caller adds it to
        /// MetaProxyProperties.
        /// </summary>
        public SMMetaProxyProperty CreateMetaProxyProperty(SMMetaProperty metaProperty)
        {
            return new SMMetaProxyProperty { UBIKID = Guid.NewGuid(), Name = metaProperty.Name, Description = metaProperty.Description, MetaProxy = this, MetaProperty = metaProperty };
        }
    }

    public class SMMetaProxyProperty : SMObject
    {
        public SMMetaProxy MetaProxy { get; set; }
        public SMMetaProperty MetaProperty { get; set; }
        public bool Import { get; set; }
        public bool Export { get; set; }
        public string ExternalPropertyID { get; set; }
        public bool IsExternalPrimaryKey { get; set; }
        public SMMetaProxy ReferenceTargetMetaProxy { get; set; }
    }
}
