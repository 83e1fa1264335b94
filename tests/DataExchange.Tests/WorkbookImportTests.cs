/*
 * Builds situations from small Excel workbooks in the test output's Data folder and checks how
 * header prefixes shape the model. Columns headed MC: become meta classes, MP: columns become
 * properties of the class to their left, and the second row gives descriptions. The tests cover
 * the resulting classes, instances and values, the single application and context with its scopes
 * and connection, and how empty, unprefixed and repeated cells are treated.
 */
using System;
using System.IO;
using System.Linq;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.Models.ACM;
using Xunit;
using static UBIK.SmartModelling.DataExchange.Tests.Catalogue;

namespace UBIK.SmartModelling.DataExchange.Tests
{
    public class WorkbookImportTests
    {
        /// <summary>
        /// Data/plant.xlsx: "MC:Area|MP:Building|MC:Equipment|MP:Type", a description row, then
        /// "North|B1|P-101|Pump", "North|B2|P-102|Pump" and "South||V-201|".
        /// </summary>
        private static Situation Build(string workbook)
        {
            // The second argument ends up as each meta class's Namespace, as the first test checks
            // with Plant.
            return new OleDBSmartModelImporter(Path.Combine(AppContext.BaseDirectory, "Data", workbook), "Plant").BuildSmartModelSituation();
        }

        [Fact]
        public void ImportsClassesInstancesAndScopesFromWorkbook()
        {
            Situation situation = Build("plant.xlsx");

            SMMetaClass area = Named<SMMetaClass>(situation, "Area");
            SMMetaClass equipment = Named<SMMetaClass>(situation, "Equipment");
            Assert.Equal(("Plant area", "Plant"), (area.Description, area.Namespace));
            // Building links to Area and not to Equipment, so each MP: column attaches to the
            // nearest MC: column on its left.
            Assert.Equal(new[] { "Building" }, area.MetaProperties.Select(link => link.MetaProperty.Name));
            Assert.Equal(PropertyTypes.String, Named<SMMetaProperty>(situation, "Type").PropertyType);
            // North appears on two rows but yields one instance, so instances are matched by cell
            // text within a class.
            Assert.Equal(new[] { "North", "South" }, area.Instances.Select(instance => instance.Name));
            SMInstance pump = Named<SMInstance>(situation, "P-101");
            Assert.Same(equipment, pump.MetaClass);
            Assert.Equal("Pump", Assert.Single(pump.Properties).PropertyValue);

            SMApplication application = Assert.Single(situation.AllModels.OfType<SMApplication>());
            SMContext context = Assert.Single(application.Contexts);
            Assert.Same(context, Assert.Single(situation.AllModels.OfType<SMContext>()));
            SMScopedMetaClass scopedArea = Named<SMScopedMetaClass>(situation, "Area");
            SMScopedMetaClass scopedEquipment = Named<SMScopedMetaClass>(situation, "Equipment");
            Assert.Equal(new ISMContextScope[] { scopedArea, scopedEquipment }, context.AllScopes);
            Assert.Same(context, scopedArea.Context);
            Assert.Same(scopedArea, Assert.Single(scopedArea.ScopedProperties).ScopedMetaClass);
            Assert.Equal(new[] { "Type" }, scopedEquipment.ScopedProperties.Select(property => property.Name));
            // Five scoped instances: North, South, P-101, P-102 and V-201, one per distinct
            // instance across both classes.
            Assert.Equal(5, situation.AllModels.OfType<SMScopedInstance>().Count());
            Assert.Equal(new[] { "P-101", "P-102" }, Named<SMScopedInstance>(situation, "North").Children.Select(child => child.SMObject.Name));
            // Only Area is a root scope; Equipment sits under it through the single connection
            // from Area to Equipment.
            Assert.Equal(new[] { scopedArea }, context.RootScopes);
            Assert.Equal(new[] { "North", "South" }, context.RootObjects.Select(root => root.Name));
            SMScopedConnection connection = Assert.Single(context.AllConnections);
            Assert.Equal((area, equipment), (connection.From, connection.To));
        }

        [Fact]
        public void EmptyCellAddsNothingAndRepeatedTextReusesTheInstance()
        {
            Situation situation = Build("plant.xlsx");

            SMInstance north = Named<SMInstance>(situation, "North");
            // North's two rows collapse into one property that ends up holding B2, the value from
            // the later row.
            Assert.Equal("B2", Assert.Single(north.Properties).PropertyValue);
            Assert.Null(Assert.Single(Named<SMInstance>(situation, "South").Properties).PropertyValue);
            Assert.Null(Assert.Single(Named<SMInstance>(situation, "V-201").Properties).PropertyValue);
            // Only three property models reach the situation: the null-valued properties from
            // South's and V-201's empty cells are not listed in AllModels, and B1 is gone.
            Assert.Equal(new[] { "B2", "Pump", "Pump" }, situation.AllModels.OfType<SMProperty>().Select(property => property.PropertyValue));
        }

        /// <summary>
        /// Data/loose.xlsx: "MC:Area|Remark|MP:Building", a description row, then "North|ok|B1"
        /// and "|x|B9".
        /// </summary>
        [Fact]
        public void UnprefixedColumnIsSkippedAndValueWithoutInstanceKeepsNoOwner()
        {
            Situation situation = Build("loose.xlsx");

            // Remark has no prefix, so that column contributes no meta property.
            Assert.Equal(new[] { "Building" }, Named<SMMetaClass>(situation, "Area").MetaProperties.Select(link => link.MetaProperty.Name));
            Assert.Equal(new[] { "North" }, situation.AllModels.OfType<SMInstance>().Select(instance => instance.Name));
            Assert.Equal("B1", Assert.Single(Named<SMInstance>(situation, "North").Properties).PropertyValue);
            // The second row has an empty Area cell, so no instance is made, yet its B9 value
            // still becomes a property whose Instance is null.
            Assert.Null(situation.AllModels.OfType<SMProperty>().Single(property => property.PropertyValue == "B9").Instance);
        }

        [Fact]
        public void PropertyColumnLeftOfEveryClassThrows()
        {
            // The exception type is pinned, so any change in how the importer fails on this
            // workbook breaks this test.
            Assert.Throws<NullReferenceException>(() => Build("headless.xlsx"));
        }
    }
}
