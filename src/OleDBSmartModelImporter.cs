/*
 * Builds a smart model situation from the first table of a spreadsheet read over OLE DB. Row 0
 * holds headers prefixed "MC:" for a meta class or "MP:" for a meta property, row 1 holds a second
 * text for each, and data starts at row 2. GetMetaModelsByColumn maps columns to meta models, then
 * LoadContent walks each data row left to right, turning class cells into instances and property
 * cells into properties of the nearest instance to their left. A map from each model to its scoped
 * object in the generated context is shared along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using UBIK.SmartModelling.Common.Models.ACM;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common;
using UBIK.Kernel;
using UBIK.Interface.Module.OLEDB;

namespace UBIK.SmartModelling.DataExchange
{
    /// <summary>
    /// The namespace passed in is given to every meta model, connection, application and context
    /// this importer creates.
    /// </summary>
    public class OleDBSmartModelImporter : SmartModelImporter
    {
        public OleDBSmartModelImporter(string importPath, string nameSpace = null)
        {
            DefaultNameSpace = nameSpace;
            ImportFilePath = importPath;
        }

        public string DefaultNameSpace
        {
            get;
            protected set;
        }

        public string ImportFilePath
        {
            get;
            protected set;
        }

        /// <summary>
        /// Any failure while reading or parsing is passed on to the caller once the connection is
        /// closed.
        /// </summary>
        protected override Situation InternalBuildSmartModelSituation()
        {
            // Models are added only after the connection is closed and only if every step
            // succeeded, in this order: meta models with the meta property behind each MP link,
            // data models, the application, the context, then all scoped objects.
            Situation situation = new Situation();

            OleDbConnection oleConn = null;
            
            Dictionary<int, SMObject> metaModelsByColumn = null;
            List<SMObject> content = null;
            Dictionary<SMObject, IScopedObject> acm = null;

            // The application and context get fresh GUIDs on each call, so two imports of the same
            // file give different identities.
            SMApplication app = CommonAccess.SmartModelFactory.CreateApplicationSmartModel(Guid.NewGuid(), DefaultNameSpace, "APP_IMPORT"
                , "Generated Application");
            SMContext ctx = CommonAccess.SmartModelFactory.CreateContextSmartModel(Guid.NewGuid(), DefaultNameSpace, "CTX_IMPORT"
                , "Generated Context");

            app.Contexts.Add(ctx);

            bool success = false;

            // Connecting, reading the table and parsing stay inside the try so the finally block
            // closes the connection on every path.
            try
            {
                oleConn = CreateConnection();

                DataTable valueTable = GetDataTable(oleConn);

                metaModelsByColumn = GetMetaModelsByColumn(valueTable);

                LoadContent(valueTable, metaModelsByColumn, ctx, out content, out acm);

                success = true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (oleConn != null)
                {
                    oleConn.Close();
                }
            }

            if (success)
            {
                if (metaModelsByColumn != null)
                {
                    foreach (var item in metaModelsByColumn.Values)
                    {
                        situation.AllModels.Add(item);

                        if (item is SMMetaClass2MetaProperty)
                        {
                            situation.AllModels.Add(((SMMetaClass2MetaProperty)item).MetaProperty);
                        }
                    }
                }

                if (content != null)
                {
                    foreach (var item in content)
                    {
                        situation.AllModels.Add(item);
                    }
                }

                // The application and context are added even when the sheet has no data rows.
                situation.AllModels.Add(app);
                situation.AllModels.Add(ctx);

                if (acm != null)
                {
                    foreach (var item in acm.Values)
                    {
                        situation.AllModels.Add((SMObject)item);
                    }
                }
            }

            return situation;
        }

        /// <summary>
        /// Rows 0 and 1 are the header rows already used by GetMetaModelsByColumn, so parsing
        /// starts at index 2; a table with two rows or fewer yields empty content and an empty
        /// scoped-object map.
        /// </summary>
        protected void LoadContent(DataTable dataTable, Dictionary<int, SMObject> metaModelsByColumn, SMContext ctx, out List<SMObject> content, out Dictionary<SMObject, IScopedObject> acm)
        {
            content = new List<SMObject>();
            acm = new Dictionary<SMObject, IScopedObject>();

            for (int i = 2; i < dataTable.Rows.Count; i++)
            {
                DataRow currentRow = dataTable.Rows[i];

                ParseRow(currentRow, metaModelsByColumn, ctx, content, acm);
            }
        }

        protected void ParseRow(DataRow currentRow, Dictionary<int, SMObject> metaModelsByColumn
            , SMContext ctx, List<SMObject> content
            , Dictionary<SMObject, IScopedObject> acm)
        {
            // Column index to the model made from that cell in this row only; the leftward
            // searches in GetOrCreateProperty and EstablishACMConnection read it, so cells must be
            // handled in ascending column order.
            Dictionary<int, SMObject> currentRowSmartModels = new Dictionary<int, SMObject>();

            for (int i = 0; i < currentRow.ItemArray.Count(); i++)
            {
                // An empty cell, including a database null whose ToString gives an empty string,
                // creates nothing and leaves a gap that the leftward searches step over.
                if (currentRow[i] != null && !"".Equals(currentRow[i].ToString()))
                {
                    SMObject currentModel = null;

                    // A column whose header has neither prefix is not in the map, so its cells
                    // give no meta model and are skipped.
                    SMObject metaModel;
                    metaModelsByColumn.TryGetValue(i, out metaModel);
                       
                    if (metaModel is SMMetaClass)
                    {
                        currentModel = GetOrCreateInstance(content, currentRow, metaModelsByColumn, acm, currentRowSmartModels, i, metaModel, ctx);
                    }
                    else if (metaModel is SMMetaClass2MetaProperty)
                    {
                        currentModel = GetOrCreateProperty(currentRow, acm
                            , currentRowSmartModels, i, metaModel);
                    }

                    // The content list is checked by reference, so an instance reused from an
                    // earlier row is recorded for this row's column but not added twice.
                    if (currentModel != null)
                    {
                        currentRowSmartModels.Add(i, currentModel);

                        if (!content.Contains(currentModel))
                        {
                            content.Add(currentModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The scoped meta property is created the first time this column's link model is seen and
        /// cached in acm; it is added to the scoped meta class only if that class already has a
        /// scoped object at that moment.
        /// </summary>
        protected SMObject GetOrCreateProperty(DataRow currentRow, Dictionary<SMObject, IScopedObject> acm, Dictionary<int, SMObject> smartModelsByRowItem, int index, SMObject metaObject)
        {
            string value = currentRow[index].ToString();

            IScopedObject acmMetaProperty;

            SMInstance instance;

            if (!acm.TryGetValue(metaObject, out acmMetaProperty))
            {
                IScopedObject scopedClass;

                if (!acm.TryGetValue(((SMMetaClass2MetaProperty)metaObject).MetaClass, out scopedClass))
                {
                    scopedClass = null;
                }

                acmMetaProperty = CommonAccess.SmartModelFactory.CreateScopedMetaPropertySmartModel(
                    ((SMMetaClass2MetaProperty) metaObject).MetaProperty, (SMScopedMetaClass)scopedClass);

                if (scopedClass != null)
                {
                    ((SMScopedMetaClass)scopedClass).ScopedProperties.Add(acmMetaProperty as SMScopedMetaProperty);
                }

                acm.Add(metaObject, acmMetaProperty);
            }
              
            // Binds to the nearest instance to the left in this row. If the row has no class value
            // before this column, the result is null and the property belongs to no instance.
            instance = (SMInstance)GetLastInstance(smartModelsByRowItem, index);
             
            SMProperty property = null;

            // An existing property is matched by comparing its Name with the link model's Name.
            if (instance != null)
                foreach (var prop in instance.Properties)
                {
                    if (prop.Name.Equals(metaObject.Name))
                    {
                        property = prop;
                        break;
                    }
                }

            SMObject model;

            // A new property is created even without an instance; it is then reachable only
            // through the content list.
            if (property == null)
            {
                model = CommonAccess.SmartModelFactory.CreatePropertySmartModel(((SMMetaClass2MetaProperty)metaObject).MetaProperty, value, instance);

                if (instance != null)
                {
                    instance.Properties.Add(model as SMProperty);
                }
            }
            else
            {
                // The value is overwritten, so two rows "P1 | 10" and "P1 | 20" for the same
                // instance leave the property at "20".
                model = property;
                ((SMProperty) model).PropertyValue = value;
            }

            return model;
        }

        /// <summary>
        /// Returns one instance per meta class and cell text, creating it on first sight; the
        /// scoped meta class is created the first time the class is met, given the context and
        /// added to its scopes.
        /// </summary>
        protected SMObject GetOrCreateInstance(List<SMObject> content, DataRow currentRow, Dictionary<int, SMObject> metaModelsByColumn, Dictionary<SMObject, IScopedObject> acm, Dictionary<int, SMObject> smartModelsByRowItem, int index, SMObject metaObject, SMContext ctx)
        {
            string value = currentRow[index].ToString();

            IScopedObject acmMetaClass;

            if (!acm.TryGetValue(metaObject, out acmMetaClass))
            {
                acmMetaClass = CommonAccess.SmartModelFactory.CreateScopedMetaClassSmartModel((SMMetaClass)metaObject);

                ((SMScopedMetaClass) acmMetaClass).Context = ctx;
                ctx.AllScopes.Add((ISMContextScope)acmMetaClass);

                acm.Add(metaObject, acmMetaClass);
            }

            SMObject instance = null;

            // Search in existing instances if there is one which matches current value
            // If so we do use the instance

            foreach (var modelContentEntry in content)
            {
                // Matching uses reference equality on the meta class and exact, case-sensitive
                // name equality, so "Pump1" and "pump1" give two instances.
                if (modelContentEntry is SMInstance
                    && ((SMInstance)modelContentEntry).MetaClass == metaObject
                    && modelContentEntry.Name.Equals(value))
                {
                    instance = modelContentEntry;
                    break;
                }
            }

            if (instance == null)
            {
                // The cell text is passed twice, once for each of the instance's text arguments.
                instance = CommonAccess.SmartModelFactory
                    .CreateInstanceSmartModelWithProperties(
                    Guid.NewGuid(), value, value, (SMMetaClass)metaObject);

                ((SMMetaClass) metaObject).Instances.Add(instance as SMInstance);

                IScopedObject acmInstance = CommonAccess.SmartModelFactory
                    .CreateScopedInstanceSmartModel((SMInstance)instance,
                    (SMScopedMetaClass)acmMetaClass);

                // Only new instances are registered here, and EstablishACMConnection reads them
                // back with the indexer, so acm always holds an entry for the instance it
                // receives.
                acm.Add(instance, acmInstance);
            }

            // Runs for reused instances too, so an instance seen in several rows can gain several
            // parents and can be both a root and a child.
            EstablishACMConnection((SMInstance)instance,
                index, metaModelsByColumn, smartModelsByRowItem,
                acmMetaClass, acm, ctx);

            return instance;
        }

        protected void EstablishACMConnection(SMInstance instance, int index, Dictionary<int, SMObject> metaModelsByColumn, Dictionary<int, SMObject> smartModelsByRowItem, IScopedObject scopedMetaClass, Dictionary<SMObject, IScopedObject> acm, SMContext ctx)
        {
            // Make child connection with closest instance

            bool found = false;
            // The first instance found to the left in this row becomes the parent. Each class pair
            // gets one connection, however many rows link it.
            SMScopedInstance scopedInstance = (SMScopedInstance)acm[instance];

            // Walks left from the column before this one; property columns are passed over because
            // only an SMInstance stops the search.
            for (int i = index - 1; i >= 0; i--)
            {
                SMObject smartModel;

                if (smartModelsByRowItem.TryGetValue(i, out smartModel))
                {
                    if (smartModel is SMInstance)
                    {
                        SMScopedInstance parentInstance = (SMScopedInstance)acm[smartModel];

                        if (!parentInstance.Children.Contains(scopedInstance))
                        { 
                            parentInstance.Children.Add(scopedInstance);
                        }

                        // The column of a found instance always maps to an SMMetaClass, since
                        // instances are made only for class columns, so this cast holds.
                        SMMetaClass parentMetaClass = (SMMetaClass)metaModelsByColumn[i];

                        SMMetaClass childMetaClass = ((SMScopedMetaClass)scopedMetaClass).SMObject;

                        // Example: a parent class named Area and a child class named Pump give the
                        // connection name "VII_REF_Area_Pump".
                        string connectionName = "VII_REF_" + parentMetaClass.Name + "_" + childMetaClass.Name;

                        if (!ctx.AllConnections.Any(connection => connection.Name == connectionName))
                        {
                            SMScopedConnection acmConnection = CommonAccess.SmartModelFactory.CreateScopedConnectionSmartModel(
                                Guid.NewGuid(), DefaultNameSpace,
                                connectionName,
                                "ReferenceViewItem " + parentMetaClass.Name
                                    + " <-> " + childMetaClass.Name,
                                parentMetaClass, childMetaClass, ctx,
                                null);

                            ctx.AllConnections.Add(acmConnection);

                            acmConnection.AreDirectDependenciesSpecified = true;
                        }
                        
                        found = true;
                        break;
                    }
                }
            }

            // With no instance to the left in this row, the scoped meta class becomes a root scope
            // and the scoped instance a root object, each added at most once.
            if(!found)
            {
                if(!ctx.RootScopes.Contains((SMScopedMetaClass)scopedMetaClass))
                {
                    ctx.RootScopes.Add((SMScopedMetaClass) scopedMetaClass);
                }

                if (!ctx.RootObjects.Contains(scopedInstance))
                {
                    ctx.RootObjects.Add(scopedInstance);
                }
            }
        }

        /// <summary>
        /// Columns are visited in ascending order so each MP column can look back to meta classes
        /// already in the map; columns with neither prefix get no entry.
        /// </summary>
        protected Dictionary<int, SMObject> GetMetaModelsByColumn(DataTable table)
        {
            Dictionary<int, SMObject> metaModels = new Dictionary<int, SMObject>();

            for (int i = 0; i < table.Columns.Count; i++)
            {
                SMObject metaModel = CreateMetaModel(table, i, metaModels);

                if (metaModel != null)
                    metaModels.Add(i, metaModel);
            }

            return metaModels;
        }

        protected SMObject CreateMetaModel(DataTable table, int index, Dictionary<int, SMObject> metaModels)
        {
            SMObject metaModel = null;
            
            // The prefix test is case-sensitive and the first three characters are cut off, so a
            // header "MC:Pump" gives the class name "Pump" while "mc:Pump" is no meta class.
            if (table.Rows[0].ItemArray[index].ToString().StartsWith("MC:"))
            {
                metaModel = CommonAccess.SmartModelFactory
                    .CreateMetaClassSmartModel(Guid.NewGuid(), DefaultNameSpace, table.Rows[0].ItemArray[index].ToString().Substring(3), table.Rows[1].ItemArray[index].ToString(), null);
            }
            else if (table.Rows[0].ItemArray[index].ToString().StartsWith("MP:"))
            {
                // Search for last metaclass
                SMMetaClass lastMetaClass = GetLastMetaClassModel(metaModels, index);

                // Every meta property from the sheet gets the String property type, whatever its
                // cells hold.
                SMMetaProperty metaProperty = CommonAccess.SmartModelFactory.CreateMetaPropertySmartModel(Guid.NewGuid(), DefaultNameSpace, table.Rows[0].ItemArray[index].ToString().Substring(3), table.Rows[1].ItemArray[index].ToString(), PropertyTypes.String, false);

                metaModel = CommonAccess.SmartModelFactory.CreateMetaClass2MetaPropertySmartModel(Guid.NewGuid(), lastMetaClass, metaProperty);

                // An "MP:" column left of every "MC:" column makes lastMetaClass null and throws.
                lastMetaClass.MetaProperties.Add(metaModel as SMMetaClass2MetaProperty);
            }

            return metaModel;
        }

        /// <summary>
        /// Finds the nearest MC column to the left of index, stepping over MP columns; with headers
        /// MC:A, MP:x, MC:B, MP:y, x belongs to A and y to B. Returns null when no class column
        /// lies to the left.
        /// </summary>
        protected SMMetaClass GetLastMetaClassModel(Dictionary<int, SMObject> metaModels, int index)
        {
            SMMetaClass lastMetaClass = null;

            for (int j = index - 1; j >= 0; j--)
            {
                SMObject model;
                metaModels.TryGetValue(j, out model);

                if (model is SMMetaClass)
                {
                    lastMetaClass = (SMMetaClass)model;
                    break;
                }
            }

            return lastMetaClass;
        }

        /// <summary>
        /// Returns the nearest instance to the left of index in the current row, whatever its meta
        /// class, or null.
        /// </summary>
        protected SMObject GetLastInstance(Dictionary<int, SMObject> smartModelsByRowItem, int index)
        {
            for (int j = index - 1; j >= 0; j--)
            {
                SMObject model;

                if (smartModelsByRowItem.TryGetValue(j, out model))
                {
                    if (model is SMInstance)
                    {
                        return model;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the third column of the first row of the OLE DB tables schema, which holds the
        /// table name; which table is used depends on the order the provider returns them, and a
        /// source with no tables makes Rows[0] throw.
        /// </summary>
        protected virtual DataTable GetDataTable(OleDbConnection oleConn)
        {
                DataTable schema =
                oleConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                                            new object[] { null, null, null, "TABLE" });
                
                string firstTable = schema.Rows[0].ItemArray[2].ToString();

                return GetDataTable(oleConn, firstTable);
        }

        protected virtual DataTable GetDataTable(OleDbConnection oleConn, string tableName)
        {
            OleDbCommand cmd = oleConn.CreateCommand();
            // The name is wrapped in square brackets with any closing bracket doubled, so a table
            // named Data]1 becomes [Data]]1], and a null name becomes [].
            cmd.CommandText = "select * from [" + (tableName ?? "").Replace("]", "]]") + "]";

            OleDbDataReader reader = cmd.ExecuteReader();

            DataTable data = new DataTable();

            // Load reads the reader to its end into the new table.
            data.Load(reader);

            return data; 
        }

        /// <summary>
        /// Opens the connection before returning it; the caller owns it and must close it, as
        /// InternalBuildSmartModelSituation does in its finally block.
        /// </summary>
        protected virtual OleDbConnection CreateConnection()
        {
            OLEExcel excel = new OLEExcel(ImportFilePath, false);
            excel.ImportMixedData = 1;

            OleDbConnection oleConn = new OleDbConnection(excel.OLEConnectString);

            oleConn.Open();

            return oleConn;
        }
    }
}
