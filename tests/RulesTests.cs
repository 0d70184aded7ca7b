/*
 * Tests of the connection rules: parsing attribute strings, matching two connections as a pair,
 * reading marker kinds and line groups from a block, the distance within which points count as
 * connected, and the tray-length rule. Blocks come mostly from rules.json, whose layout the
 * summary below describes. Each block is read through the Block helper in its own short
 * transaction, and the tests then use the returned object outside it.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.Extension;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using Xunit;

namespace SoldeVan.Tests
{
    /// <summary>
    /// rules.json: A1 is a Part (side view, Исполнение Ц); A2 the same Part turned a quarter turn at
    /// (5000, 0) (front view, Исполнение Н). A Part's point markers are, in order, a start facing -X,
    /// an end facing +X at (1000, 0), an Any and a ШИНА end; its line G1 runs from (0, 50) to
    /// (1000, 50) facing +Y; its groups NoEnd, Mixed and Short can't form lines.
    /// </summary>
    public class RulesTests
    {
        internal static AcadBlockWithConn Block(Document doc, string handle)
        {
            // isInit: true reads the block without a pick point. The transaction is disposed
            // without a commit when the block is returned.
            using (var tr = doc.Database.TransactionManager.StartTransaction())
                return AcadBlockWithConn.TryGetBlock(tr, doc.Get<BlockReference>(handle).ObjectId, isInit: true);
        }

        private static ConnectingPair Pair(string first, string second)
        {
            // The pair gets names and no attributes, so only names and marker kinds decide whether
            // it matches.
            var pair = new ConnectingPair();
            pair.FirstConnection.Name = first;
            pair.SecondConnection.Name = second;
            return pair;
        }

        [Fact]
        public void SetAttrsParsesTrimmedEntriesAndSkipsThoseWithoutColon()
        {
            var info = new ConnectionInfo();
            // Keys and values are trimmed and values split on commas, so this gives Исполнение →
            // [Ц, Н] and Вид → [Вид сверху]. The entry without a colon is dropped.
            info.SetAttrs(" Исполнение : Ц, Н ;без двоеточия; Вид:Вид сверху");

            Assert.Equal(new[] { "Исполнение", "Вид" }, info.Attributes.Keys);
            Assert.Equal(new[] { "Ц", "Н" }, info.Attributes["Исполнение"]);
            Assert.Equal(new[] { "Вид сверху" }, info.Attributes["Вид"]);
        }

        [Fact]
        public void SetAttrsRejectsARepeatedKey()
        {
            // Giving Вид twice makes SetAttrs throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new ConnectionInfo().SetAttrs("Вид: a; Вид: b"));
        }

        [Fact]
        public void InfoSuitsWhenEveryAttributeOfTheParentHoldsAnAllowedValue()
        {
            var start = Block(Drawing.Open("rules.json"), "A1").PointConnections[0];
            Func<string, bool> suits = attrs =>
            {
                var info = new ConnectionInfo();
                info.SetAttrs(attrs);
                return info.IsSuitable(start);
            };

            // An empty string sets no attributes, so any parent suits.
            Assert.True(suits(""));
            // Keys match whatever their case. Ц is among the allowed values, and A1 is a side
            // view.
            Assert.True(suits("ИСПОЛНЕНИЕ: Н, Ц; вид: Вид сбоку"));
            // A1 is a side view, not Вид сверху, so one failing attribute rejects the whole info.
            Assert.False(suits("Исполнение: Ц; Вид: Вид сверху"));
        }

        [Fact]
        public void PairMatchesConnectionsInEitherOrderWithEachSideItsOwnAttributes()
        {
            var doc = Drawing.Open("rules.json");
            var a1 = Block(doc, "A1").PointConnections;
            var a2 = Block(doc, "A2").PointConnections;
            var pair = Pair("ЛОТОК", "ШИНА");
            pair.FirstConnection.SetAttrs("Исполнение: Ц");
            pair.SecondConnection.SetAttrs("Исполнение: Н");

            // a1[0] is a ЛОТОК start on a part of Исполнение Ц, a2[3] a ШИНА end on one of Н.
            Assert.True(pair.IsSuitable(a1[0], a2[3]));
            // Swapping the arguments still matches, because each side is checked against whichever
            // connection fits it.
            Assert.True(pair.IsSuitable(a2[3], a1[0]));
            // Here the ЛОТОК start sits on an Н part and the ШИНА end on a Ц part, so neither
            // order satisfies the attributes.
            Assert.False(pair.IsSuitable(a2[0], a1[3]));
            // a1[3] is of type ШИНА, so a pair naming ЛОТОК twice rejects it.
            Assert.False(Pair("ЛОТОК", "ЛОТОК").IsSuitable(a1[0], a1[3]));
        }

        [Fact]
        public void StartMeetsEndAnyPointMeetsAnythingAndLineMeetsLine()
        {
            var block = Block(Drawing.Open("rules.json"), "A1");
            var (start, end, any) = (block.PointConnections[0], block.PointConnections[1], block.PointConnections[2]);
            var line = block.LinesConnection[0];
            var pair = Pair("ЛОТОК", "ЛОТОК");

            Assert.True(pair.IsSuitable(start, end));
            Assert.True(pair.IsSuitable(end, start));
            // Two starts never match; only a start with an end does.
            Assert.False(pair.IsSuitable(start, start));
            // An Any point matches a start or an end on either side.
            Assert.True(pair.IsSuitable(any, start));
            Assert.True(pair.IsSuitable(end, any));
            Assert.True(pair.IsSuitable(line, line));
        }

        [Fact]
        public void MarkersGetTheirKindFromTheirAttributesAndTheViewFromTheParent()
        {
            var doc = Drawing.Open("rules.json");
            var block = Block(doc, "A1");

            // The non-dynamic ConnectionPointOld and the dynamic Bolt are no markers.
            Assert.Equal("StartPoint ЛОТОК, EndPoint ЛОТОК, AnyPoint ЛОТОК, EndPoint ШИНА",
                string.Join(", ", block.PointConnections.Select(x => x.TypeOfConnection + " " + x.ConnectionType)));
            Assert.Equal("Вид сбоку", block.PointConnections[0].View);

            var line = block.LinesConnection.Single();
            Assert.Equal(TypeOfConnection.Line, line.TypeOfConnection);
            Assert.Equal("ЛОТОК", line.ConnectionType);
            Assert.Equal(TypeOfConnection.StartOfLine, line.Start.TypeOfConnection);
            Assert.Equal(TypeOfConnection.EndOfLine, line.End.TypeOfConnection);
            // The line's endpoints carry the name of the group they came from.
            Assert.Equal("G1", line.Start.NameGroup);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
                Assert.Equal(TypeOfConnection.None, new ConnectionPoint(tr, doc.Get<BlockReference>("D1").ObjectId, block).TypeOfConnection);
        }

        [Fact]
        public void GroupsWithoutEndWithMixedTypesOrTooShortAreDroppedAndTheBlockKeepsTheRest()
        {
            var block = Block(Drawing.Open("rules.json"), "A1");

            // Of G1, NoEnd, Mixed and Short, only G1 becomes a line, and dropping the others does
            // not remove any of the four point markers.
            Assert.Equal(new[] { "G1" }, block.LinesConnection.Select(x => x.NameGroup));
            Assert.Equal(4, block.PointConnections.Count);
        }

        [Fact]
        public void FacingPointsAreConnectedWithinAThousandth()
        {
            var doc = Drawing.Open("trays.json");
            // A1's end and A2's start meet at (3000, 0), facing each other.
            var end = Block(doc, "A1").PointConnections[1];
            var next = Block(doc, "A2");

            // A shift of 0.0005 is within a thousandth, so the points still count as connected.
            next.ChangePosition(Matrix3d.Displacement(new Vector3d(0.0005, 0, 0)));
            Assert.True(end.IsConnected(next.PointConnections[0]));

            next.ChangePosition(Matrix3d.Displacement(new Vector3d(0.0015, 0, 0)));
            // After the second shift the gap is at least 0.0015, which is past a thousandth.
            Assert.False(end.IsConnected(next.PointConnections[0]));
        }

        [Fact]
        public void ABlockFetchedWithoutAPickPointIsLeftInPlace()
        {
            var block = Block(Drawing.Open("rules.json"), "A1");

            // Without a pick point, the change matrix toward any point is the identity, so (7, 8)
            // stays where it is.
            Assert.Equal(new Point3d(7, 8, 0), new Point3d(7, 8, 0).TransformBy(block.GetChangeMatrix(new Point3d(100, 100, 0))));
        }

        [Fact]
        public void TraysOverThreeThousandAreTooLongOnlyInTopOrFrontView()
        {
            var doc = Drawing.Open("rules.json");

            // A1 is a side view, so the length rule does not reject it; A2, the same part in front
            // view, does fail.
            Assert.True(Block(doc, "A1").IsRightLengthOfBusbar());
            Assert.False(Block(doc, "A2").IsRightLengthOfBusbar());
            Assert.True(Block(doc, "C1").IsRightLengthOfBusbar());
            Assert.False(Block(doc, "C2").IsRightLengthOfBusbar());
        }
    }
}
