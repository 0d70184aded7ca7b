/*
 * End-to-end tests of each command against trays.json. Each test opens the drawing with the
 * answers its prompts will read, calls the command's entry point as the host would, and then
 * checks block properties, positions, colours or the contents of model space. Selections are given
 * as handles, one prompt per input line, and a blank line answers a prompt with nothing. The last
 * test runs the console host in-process and checks the drawing it saves.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.Commands;
using SoldeVan.Model;
using SoldeVan.Test;
using Xunit;

namespace SoldeVan.Tests
{
    /// <summary>One test a job, through the command as the host runs it.</summary>
    public class JobTests
    {
        private static string CaptureOutput(Action action)
        {
            // The old writer is restored in finally, so an action that throws cannot leave later
            // tests writing into this buffer.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        private static ObjectId[] ModelSpace(Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            // Tests call Skip(before) on this array, so they count on new entities coming after
            // the existing ones.
            return ((BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(doc.Database).GetObject(OpenMode.ForRead)).ToArray();
        }

        private static void AssertPlace(BlockReference block, double x, double y, double rotation)
        {
            Assert.Equal(x, block.Position.X, 6);
            Assert.Equal(y, block.Position.Y, 6);
            // Rotation is compared through the sine and cosine of the difference, so angles a full
            // turn apart, such as 0 and 2π, count as equal.
            Assert.Equal(0, Math.Sin(block.Rotation - rotation), 6);
            Assert.Equal(1, Math.Cos(block.Rotation - rotation), 6);
        }

        [Fact]
        public void HideAndShowSwitchTheCalloutOfEachSelectedBlock()
        {
            // The first input line is the selection for hiding (A1, A2, A4); the second is the
            // selection for showing (A1).
            var doc = Drawing.Open("trays.json", "A1 A2 A4\nA1\n");

            string output = CaptureOutput(() => Callout.Instance.HideCallout());
            Assert.Equal("Без выноски", doc.Get<BlockReference>("A1").Property("Выноска"));
            Assert.Equal("Без выноски", doc.Get<BlockReference>("A2").Property("Выноска"));
            // A3 was not selected and keeps its callout.
            Assert.Equal("С выноской", doc.Get<BlockReference>("A3").Property("Выноска"));
            Assert.Contains("не найден атрибут Выноска", output);
            // A4 has no Выноска property: the command prints that and goes on, and A4 keeps its
            // two properties unchanged.
            Assert.Equal(2, doc.Get<BlockReference>("A4").DynamicBlockReferencePropertyCollection.Count);

            Callout.Instance.ShowCallout();
            Assert.Equal("С выноской", doc.Get<BlockReference>("A1").Property("Выноска"));
        }

        [Fact]
        public void DraggedConnectionGripSnapsToThePartnerOrFollowsTheCursor()
        {
            var doc = Drawing.Open("trays.json");
            // The overrule has to be running for DragGrip to snap. Stopping it in finally keeps it
            // from reaching later tests.
            ConnectionGripOverrule.StartIfNotStarted();
            try
            {
                // A point marker dropped 50 from a partner's end lands on it, facing it.
                var a3 = doc.Get<BlockReference>("A3");
                // The grip ends at (6050, 30). Instead of following the cursor, the block lands at
                // (6000, 0) with rotation 0.
                Assert.True(doc.Editor.DragGrip(a3.ObjectId, new Point3d(0, 1000, 0), new Vector3d(6050, -970, 0)));
                AssertPlace(a3, 6000, 0, 0);

                // A5 must turn clockwise by 1 radian to face A6's end.
                var a5 = doc.Get<BlockReference>("A5");
                // The grip ends at (3010, -1490), and A5 settles at (3000, -1500) with rotation 0.
                Assert.True(doc.Editor.DragGrip(a5.ObjectId, new Point3d(3050, -1440, 0), new Vector3d(-40, -50, 0)));
                AssertPlace(a5, 3000, -1500, 0);

                // A line marker lands on the partner line, turning clockwise by 0.5 radian.
                var l2 = doc.Get<BlockReference>("F2");
                // The grip ends at (20, -2980), and the block lands at (0, -3000) turned half a
                // turn.
                Assert.True(doc.Editor.DragGrip(l2.ObjectId, new Point3d(150, -2980, 0), new Vector3d(-130, 0, 0)));
                AssertPlace(l2, 0, -3000, Math.PI);

                // With no partner within 100, the block follows the cursor.
                var a1 = doc.Get<BlockReference>("A1");
                // The grip moves from (3000, 0) to (3000, 500), and the whole block moves up by
                // the same 500, from the origin to (0, 500).
                Assert.True(doc.Editor.DragGrip(a1.ObjectId, new Point3d(3000, 0, 0), new Vector3d(0, 500, 0)));
                AssertPlace(a1, 0, 500, 0);
            }
            finally
            {
                ConnectionGripOverrule.Stop();
            }
            // With the overrule stopped, the same kind of drag on A1's moved grip returns false.
            Assert.False(doc.Editor.DragGrip(doc.Get<BlockReference>("A1").ObjectId, new Point3d(3000, 500, 0), new Vector3d(0, 500, 0)));
        }

        [Fact]
        public void SpecificationCountsArticlesFastenersOfEachJointAndCovers()
        {
            var doc = Drawing.Open("trays.json");
            // Turning on the cover for A1 is what brings the ПРИМЕР-К-100 row into the expected
            // list.
            doc.Get<BlockReference>("A1").DynamicBlockReferencePropertyCollection.First(x => x.PropertyName == "Наличие крышки").Value = "Да";
            var ids = new[] { "A1", "A2" }.Select(x => doc.Get<BlockReference>(x).ObjectId).ToList();

            SpecData spec = SpecManager.GetSpecData(ids);
            // Assert.Equal compares the sequences in order, so both the row order and the counts
            // matter: one joint between A1 and A2 gives one ПС-01 and four ВТ-01.
            Assert.Equal(new[] { "ПРИМЕР-К-100 1", "CMZ12-VT-05-008 1", "ПРИМЕР-Л-100 2", "ПРИМЕР-ПС-01 1", "ПРИМЕР-ВТ-01 4" },
                spec.SpecRows.Select(x => x.VendorCode + " " + x.Count));

            Table table = spec.GetTable();
            // Seven rows are the title, the header and the five spec rows; the six columns match
            // the header below.
            Assert.Equal(7, table.NumRows);
            Assert.Equal(6, table.NumColumns);
            Assert.Equal("Спецификация", table.Cells[0, 0].Value);
            Assert.Equal(new object[] { "Поз.", "Артикул", "Исполнение", "Наименование", "Кол.", "Единицы измерения" },
                Enumerable.Range(0, 6).Select(x => table.Cells[1, x].Value));
            // Position numbers start at "1" and are stored as strings.
            Assert.Equal(new object[] { "1", "ПРИМЕР-К-100" }, new[] { table.Cells[2, 0].Value, table.Cells[2, 1].Value });
            // Row 6 holds the fifth item, and its count "4" sits in column 4 (Кол.).
            Assert.Equal(new object[] { "5", "ПРИМЕР-ВТ-01", "4" }, new[] { table.Cells[6, 0].Value, table.Cells[6, 1].Value, table.Cells[6, 4].Value });

            // A length of 7000 on A2 is over the 3-metre limit, so building the spec throws a
            // plain Exception. StartsWith is used because the message goes on past this sentence.
            doc.Get<BlockReference>("A2").DynamicBlockReferencePropertyCollection.First(x => x.PropertyName == "Длина лотка").Value = 7000d;
            var error = Assert.Throws<Exception>(() => SpecManager.GetSpecData(ids));
            Assert.StartsWith("В числе выбранных элементов для специифкации есть лотки длинной больше 3 метров.", error.Message);
        }

        [Fact]
        public void CheckColoursJoinedBlocksByLayerAndLonelyOnesAsFailed()
        {
            // Three blocks and the line B1 are selected together.
            var doc = Drawing.Open("trays.json", "A1 A2 A3 B1\n");

            CheckerConnectionBlock.Instance.Command();

            foreach (string handle in new[] { "A1", "A2" })
            {
                var color = doc.Get<BlockReference>(handle).Color;
                // The method and the index are compared as a tuple, so a failure shows both.
                Assert.Equal((Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, (short)0), (color.ColorMethod, color.ColorIndex));
            }
            var failed = doc.Get<BlockReference>("A3").Color;
            // A3 has no partner among the selection and is marked with ACI colour 240.
            Assert.Equal((Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)240), (failed.ColorMethod, failed.ColorIndex));
            // B1 is not a block and keeps index 256, which is ByLayer.
            Assert.Equal(256, doc.Get<Line>("B1").Color.ColorIndex);
        }

        [Fact]
        public void DivideSplitsALongTrayEndToEndAlongItsOwnXAxis()
        {
            // Only A7 gets divided. A1 is already 3000, and A4 keeps 7000 even though it is
            // selected.
            var doc = Drawing.Open("trays.json", "A7 A1 A4\n");
            int before = ModelSpace(doc).Length;

            DivideLongBlocks.Instance.Command();

            var added = ModelSpace(doc).Skip(before).Select(x => (BlockReference)x.GetObject(OpenMode.ForRead)).ToList();
            var a7 = doc.Get<BlockReference>("A7");
            // A7's 7000 is split into 3000 + 3000 + 1000. A7 keeps the first piece, and the two
            // new blocks follow in the order they were added.
            Assert.Equal(new object[] { 3000d, 3000d, 1000d }, new[] { a7 }.Concat(added).Select(x => x.Property("Длина лотка")));
            AssertPlace(a7, -5000, 0, Math.PI / 2);
            // A7 is turned a quarter turn, so its own X axis points along world +Y. The pieces
            // therefore start at y = 0, 3000 and 6000 from (-5000, 0).
            AssertPlace(added[0], -5000, 3000, Math.PI / 2);
            AssertPlace(added[1], -5000, 6000, Math.PI / 2);
            Assert.Equal(3000d, doc.Get<BlockReference>("A1").Property("Длина лотка"));
            Assert.Equal(7000d, doc.Get<BlockReference>("A4").Property("Длина лотка"));
        }

        [Fact]
        public void ReplaceRestylesTheDefinitionsInUse()
        {
            var doc = Drawing.Open("trays.json");
            var tray = (BlockTableRecord)doc.Get<BlockReference>("A1").BlockTableRecord.GetObject(OpenMode.ForRead);
            // The definition's entities are captured before Replace and checked afterwards.
            var entities = tray.Cast<ObjectId>().Select(x => x.GetObject(OpenMode.ForRead)).ToList();

            new SYNONIXReplaceCommand().Replace();

            Assert.All(entities.OfType<Line>(), x => Assert.Equal(LineWeight.ByBlock, x.LineWeight));
            var text = entities.OfType<DBText>().Single();
            Assert.Equal("GostCommon", ((TextStyleTableRecord)text.TextStyleId.GetObject(OpenMode.ForRead)).Name);

            // Without a GostCommon style, texts keep theirs.
            doc = Drawing.Open("trays.json");
            var style = (TextStyleTableRecord)doc.Get<BlockReference>("A1").Database.GetObjectId(false, text.TextStyleId.Handle, 0).GetObject(OpenMode.ForRead);
            style.Name = "Другой";
            text = ((BlockTableRecord)doc.Get<BlockReference>("A1").BlockTableRecord.GetObject(OpenMode.ForRead)).Cast<ObjectId>()
                .Select(x => x.GetObject(OpenMode.ForRead)).OfType<DBText>().Single();
            ObjectId styleBefore = text.TextStyleId;
            new SYNONIXReplaceCommand().Replace();
            // Style ids are compared, so even a different style with the same name would fail this
            // check.
            Assert.Equal(styleBefore, text.TextStyleId);
        }

        [Fact]
        public void InsertManyCopiesTheFirstSelectedBlockAThousandTimes()
        {
            // A2 is selected first, so it is the block that gets copied. The second newline
            // answers the next run's selection prompt with nothing.
            var doc = Drawing.Open("trays.json", "A2 A1\n\n");
            int before = ModelSpace(doc).Length;

            TestCommand.TestInsertManyDynBl();

            var copies = ModelSpace(doc).Skip(before).Select(x => (BlockReference)x.GetObject(OpenMode.ForRead)).ToList();
            Assert.Equal(1000, copies.Count);
            Assert.All(copies, x => Assert.Equal("Лоток 3000", x.Name));
            var copy = copies.Last();
            // The first attribute of a copy carries the article of the source block.
            Assert.Equal("ПРИМЕР-Л-100", ((AttributeReference)copy.AttributeCollection.First().GetObject(OpenMode.ForRead)).TextString);
            Assert.Equal(3000d, copy.Property("Длина лотка"));

            TestCommand.TestInsertManyDynBl();
            // The second run has an empty selection and adds nothing, so the count stays at before
            // + 1000.
            Assert.Equal(before + 1000, ModelSpace(doc).Length);
        }

        [Fact]
        public void ConsoleHostLoadsThePluginRunsACommandAndSavesTheDrawing()
        {
            // A temporary file is the save target. The host gets its arguments in order: drawing,
            // plugin assembly, output path.
            string saved = Path.GetTempFileName();
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
            string drawing = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drawings", "trays.json");
            TextReader input = Console.In;
            // The scripted console input hides A1's callout and then gives a command the host
            // cannot resolve.
            Console.SetIn(new StringReader("soldevanhidecallout\nA1\nNoSuchCommand\n"));
            try
            {
                int exitCode = 0;
                // The host's entry point is invoked through reflection inside this process, and
                // the lambda stores its return value in exitCode.
                string output = CaptureOutput(() => exitCode = (int)System.Reflection.Assembly.LoadFrom(host).EntryPoint
                    .Invoke(null, new object[] { new[] { drawing, typeof(Callout).Assembly.Location, saved } }));
                // The unknown command only prints a message; the host still exits with 0.
                Assert.Equal(0, exitCode);
                Assert.Contains("Unknown command \"NoSuchCommand\"", output);
            }
            finally
            {
                Console.SetIn(input);
            }

            // The saved drawing is reopened to confirm the command's change reached the file,
            // while A2 stays untouched.
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Open(saved, false);
            Assert.Equal("Без выноски", doc.Get<BlockReference>("A1").Property("Выноска"));
            Assert.Equal("С выноской", doc.Get<BlockReference>("A2").Property("Выноска"));
            File.Delete(saved);
        }
    }
}
