/*
 * Tests of command registration across the plugin assembly, of blocks that are not blocks at all,
 * of the turn applied when a point or line marker snaps onto its partner, and of the distance from
 * a point to a line marker's segment. Snapping is checked by comparing the marker's X axis after
 * the change with the reverse of the partner's X axis, and by comparing their positions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using SoldeVan.Commands;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using Xunit;

namespace SoldeVan.Tests
{
    /// <summary>Command names, the non-block case, signed turns when snapping and the distance to a segment.</summary>
    public class SlipRulesTests
    {
        private static IEnumerable<string> CommandNames(MethodInfo method)
        {
            try
            {
                // Each CommandMethod attribute on the method gives its global name.
                return method.GetCustomAttributes<CommandMethodAttribute>().Select(x => x.GlobalName).ToList();
            }
            catch (FileNotFoundException)
            {
                // Mono can't read a method whose signature names a WPF type; commands are void and
                // take nothing, so none is skipped.
                return Enumerable.Empty<string>();
            }
        }

        [Fact]
        public void CheckerHasItsOwnCommandNameAndNoNameIsTakenTwice()
        {
            // DeclaredOnly keeps inherited methods from being counted again under each subclass.
            // Names are upper-cased because command names are matched without regard to case.
            var names = typeof(CheckerConnectionBlock).Assembly.GetTypes()
                .SelectMany(x => x.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .SelectMany(CommandNames)
                .Select(x => x.ToUpperInvariant())
                .ToList();

            Assert.Equal("SoldeVanCheckerConnectionBlock", typeof(CheckerConnectionBlock).GetMethod("Command").GetCustomAttribute<CommandMethodAttribute>().GlobalName);
            Assert.Contains("SOLDEVANCREATESPEC", names);
            // Grouping the names leaves only those that occur more than once, and there must be
            // none.
            Assert.Empty(names.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key));
        }

        [Fact]
        public void TryGetBlockGivesNullForALineAndTheCheckSkipsIt()
        {
            var doc = Drawing.Open("trays.json");
            var line = doc.Get<Line>("B1").ObjectId;

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Assert.Null(AcadBlockWithConn.TryGetBlock(tr, line, isInit: true));
                // Both overloads of TryGetBlock return null for a line.
                Assert.Null(AcadBlockWithConn.TryGetBlock(tr, line, Point3d.Origin));
                // The test passes as long as Check goes through a list that contains a line
                // without throwing.
                CheckerManager.Check(tr, new List<ObjectId> { doc.Get<BlockReference>("A1").ObjectId, line });
            }
        }

        [Fact]
        public void PointTurningClockwiseEndsFacingItsPartner()
        {
            var doc = Drawing.Open("rules.json");
            var partner = RulesTests.Block(doc, "A2").PointConnections[1];
            AcadBlockWithConn block;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
                block = AcadBlockWithConn.TryGetBlock(tr, doc.Get<BlockReference>("A1").ObjectId, new Point3d(1000, 0, 0));
            var end = block.MainConnection;
            // The end should finish facing its partner, which means its X axis should point
            // against the partner's X axis.
            var facing = -Vector3d.XAxis.TransformBy(partner.GetTotalTransform());

            // The end faces +X and the partner +Y, so the end must turn a quarter turn clockwise;
            // it turns about itself before it moves, so one step lands it on the partner.
            block.GetChangeMatrix(partner);
            Assert.True(Vector3d.XAxis.TransformBy(end.GetTotalTransform()).IsCodirectionalTo(facing));
            Assert.Equal(partner.GetPosition(), end.GetPosition());
        }

        [Fact]
        public void LineTurningClockwiseEndsFacingItsPartner()
        {
            var doc = Drawing.Open("rules.json");
            var line = RulesTests.Block(doc, "A1").LinesConnection[0];
            var partner = RulesTests.Block(doc, "A2").LinesConnection[0];

            // The matrix is returned, not applied, so the test applies it to the line's axis and
            // position itself.
            var matrix = line.GetChangeMatrixOFCurrentPointPosition(partner);

            var x = Vector3d.XAxis.TransformBy(line.GetTotalTransform()).TransformBy(matrix);
            Assert.True(x.IsCodirectionalTo(-Vector3d.XAxis.TransformBy(partner.GetTotalTransform())));
            Assert.Equal(partner.GetPosition(), line.GetPosition().TransformBy(matrix));
        }

        [Fact]
        public void DistanceToALineBeyondItsEndIsMeasuredToTheEnd()
        {
            var line = RulesTests.Block(Drawing.Open("rules.json"), "A1").LinesConnection[0];

            // G1 runs from (0, 50) to (1000, 50). Since 1300 lies beyond its end, the distance is
            // measured to (1000, 50): √(300² + 400²) = 500.
            Assert.Equal(500, ConnectionManager.GetDistanceToLine(new Point3d(1300, 450, 0), line), 9);
        }
    }
}
