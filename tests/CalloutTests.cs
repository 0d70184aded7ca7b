using Autodesk.AutoCAD.DatabaseServices;
using SoldeVan.Commands;
using Xunit;

namespace SoldeVan.Tests
{
    public class CalloutTests
    {
        [Fact]
        public void HideAndShowSwitchTheCalloutOfEachSelectedBlock()
        {
            var doc = Drawing.Open("trays.json", "A1 A2\nA1\n");

            Callout.Instance.HideCallout();
            Assert.Equal("Без выноски", doc.Get<BlockReference>("A1").Property("Выноска"));
            Assert.Equal("Без выноски", doc.Get<BlockReference>("A2").Property("Выноска"));
            Assert.Equal("С выноской", doc.Get<BlockReference>("A3").Property("Выноска"));

            Callout.Instance.ShowCallout();
            Assert.Equal("С выноской", doc.Get<BlockReference>("A1").Property("Выноска"));
        }
    }
}
