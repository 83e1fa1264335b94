// Stand-in for the host platform's smart model factory and provider, which can't be had here.
// Each Create method builds a model from its arguments and sets the ends it is handed; it adds
// nothing to an owner's collection, since the callers add for themselves.
using System;
using UBIK.Kernel;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.Models.ACM;
using UBIK.SmartModelling.Common.SmartModels.Models.Proxy;

namespace UBIK.SmartModelling.Common.CommonAccess
{
    /// <summary>
    /// Hands the models of a kernel to the synchronizer.
    /// </summary>
    public class SmartModelProvider
    {
        public SmartModelProvider(UBIKEnvironment environment)
        {
            Environment = environment;
        }

        public UBIKEnvironment Environment { get; private set; }
    }

    /// <summary>
    /// Creates smart models.
    /// </summary>
    public class SmartModelFactory
    {
        #region Models
        public SMSelectiveList CreateSelectiveListSmartModel(Guid id, string nameSpace, string name, string description, PropertyTypes type)
        {
            return Create(new SMSelectiveList { PropertyType = type }, id, nameSpace, name, description);
        }

        public SMSelectiveItem CreateSelectiveItemSmartModel(Guid id, string nameSpace, string name, string description, SMSelectiveList selectiveList)
        {
            return Create(new SMSelectiveItem { SelectiveList = selectiveList }, id, nameSpace, name, description);
        }

        public SMUnit CreateUnitBaseSmartModel(Guid id, string nameSpace, string name, string description, string quantitySymbol)
        {
            return Create(new SMUnit { QuantitySymbol = quantitySymbol }, id, nameSpace, name, description);
        }

        public SMUnitItem CreateUnitItemSmartModel(Guid id, string nameSpace, string name, string description, double factor, double offset, string symbol, SMUnit unit)
        {
            return Create(new SMUnitItem { Factor = factor, Offset = offset, Symbol = symbol, Unit = unit }, id, nameSpace, name, description);
        }

        public SMMetaClass CreateMetaClassSmartModel(Guid id, string nameSpace, string name, string description, SMMetaClass parent)
        {
            return Create(new SMMetaClass { Parent = parent }, id, nameSpace, name, description);
        }

        public SMMetaProperty CreateMetaPropertySmartModel(Guid id, string nameSpace, string name, string description, PropertyTypes type, bool multiLanguage = false)
        {
            return Create(new SMMetaProperty { PropertyType = type, MultiLanguage = multiLanguage }, id, nameSpace, name, description);
        }

        /// <summary>
        /// The link carries the meta property's name.
        /// </summary>
        public SMMetaClass2MetaProperty CreateMetaClass2MetaPropertySmartModel(Guid id, SMMetaClass metaClass, SMMetaProperty metaProperty)
        {
            return Create(new SMMetaClass2MetaProperty { MetaClass = metaClass, MetaProperty = metaProperty }, id, metaProperty.Namespace, metaProperty.Name, metaProperty.Description);
        }

        public SMMetaProxy CreateMetaProxySmartModel(Guid id, string nameSpace, string name, string description, SMMetaProxy parent, SMMetaClass metaClass)
        {
            return Create(new SMMetaProxy { Parent = parent, MetaClass = metaClass }, id, nameSpace, name, description);
        }

        /// <summary>
        /// The instance gets one property, with no value, per meta property of its class.
        /// </summary>
        public SMInstance CreateInstanceSmartModelWithProperties(Guid id, string name, string description, SMMetaClass metaClass)
        {
            SMInstance instance = Create(new SMInstance { MetaClass = metaClass }, id, metaClass.Namespace, name, description);
            foreach (SMMetaClass2MetaProperty link in metaClass.MetaProperties)
            {
                instance.Properties.Add(CreatePropertySmartModel(link.MetaProperty, null, instance));
            }
            return instance;
        }

        /// <summary>
        /// The property carries its meta property's name.
        /// </summary>
        public SMProperty CreatePropertySmartModel(SMMetaProperty metaProperty, string value, SMInstance instance)
        {
            return Create(new SMProperty { MetaProperty = metaProperty, PropertyValue = value, Instance = instance }, Guid.NewGuid(), metaProperty.Namespace, metaProperty.Name, metaProperty.Description);
        }
        #endregion "Models"

        #region Application and context
        public SMApplication CreateApplicationSmartModel(Guid id, string nameSpace, string name, string description)
        {
            return Create(new SMApplication(), id, nameSpace, name, description);
        }

        public SMContext CreateContextSmartModel(Guid id, string nameSpace, string name, string description)
        {
            return Create(new SMContext(), id, nameSpace, name, description);
        }

        public SMScopedMetaClass CreateScopedMetaClassSmartModel(SMMetaClass metaClass)
        {
            return CreateScoped(new SMScopedMetaClass(), metaClass);
        }

        public SMScopedMetaProperty CreateScopedMetaPropertySmartModel(SMMetaProperty metaProperty, SMScopedMetaClass scopedMetaClass)
        {
            return CreateScoped(new SMScopedMetaProperty { ScopedMetaClass = scopedMetaClass }, metaProperty);
        }

        public SMScopedInstance CreateScopedInstanceSmartModel(SMInstance instance, SMScopedMetaClass scopedMetaClass)
        {
            return CreateScoped(new SMScopedInstance { ScopedMetaClass = scopedMetaClass }, instance);
        }

        public SMScopedConnection CreateScopedConnectionSmartModel(Guid id, string nameSpace, string name, string description, SMMetaClass from, SMMetaClass to, SMContext context, SMMetaProperty referenceProperty)
        {
            return Create(new SMScopedConnection { From = from, To = to, Context = context, ReferenceProperty = referenceProperty }, id, nameSpace, name, description);
        }
        #endregion "Application and context"

        #region Private Methods
        private static T Create<T>(T model, Guid id, string nameSpace, string name, string description) where T : SMObject
        {
            model.UBIKID = id;
            model.Namespace = nameSpace;
            model.Name = name;
            model.Description = description;
            return model;
        }

        /// <summary>
        /// A scoped object is a model of its own, with a new id and the names of what it scopes.
        /// </summary>
        private static TScoped CreateScoped<TScoped, T>(TScoped scoped, T model) where TScoped : SMScopedObject<T> where T : SMObject
        {
            scoped.SMObject = model;
            return Create(scoped, Guid.NewGuid(), model.Namespace, model.Name, model.Description);
        }
        #endregion "Private Methods"
    }
}
