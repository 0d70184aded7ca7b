/*
 * Holds one line of the specification, filled from a block's attributes, a connecting fastener or
 * a cover pair. Count starts at 1 and Units at the pieces unit unless the source overrides them.
 */
namespace SoldeVan.Model
{
    internal class SpecRow
    {
        public string VendorCode = string.Empty;

        public string Performance = string.Empty;

        public string Name = string.Empty;

        public int Count = 1;

        public string Mass = string.Empty;

        public string Units = "шт.";

        /// <summary>
        /// Reads only these four attributes, so Count stays 1 and Units keeps its default; each
        /// block counts as one piece.
        /// </summary>
        public SpecRow(AcadBlockRef acadBlockRef)
        {
            VendorCode = acadBlockRef.GetValueFromAttr("Артикул");
            Performance = acadBlockRef.GetValueFromAttr("Исполнение");
            Name = acadBlockRef.GetValueFromAttr("Наименование");
            Mass = acadBlockRef.GetValueFromAttr("Масса");
        }

        /// <summary>
        /// Mass and Units keep their defaults; the fastener's own Count replaces the default of 1.
        /// </summary>
        public SpecRow(ConnectingFastener connectingFastener)
        {
            VendorCode = connectingFastener.VendorCode;
            Name = connectingFastener.Name;
            Performance = connectingFastener.Performance;
            Count = connectingFastener.Count;
        }

        public SpecRow(CoverPair coverPair)
        {
            VendorCode = coverPair.VendorCode;
            Performance = coverPair.Performance;
            Mass = coverPair.Mass;
            Units = coverPair.Units;
            Name = coverPair.Name;
            Count = coverPair.Count;
        }
    }
}
