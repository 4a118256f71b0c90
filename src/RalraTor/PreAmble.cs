/*
 * Holds one measured preamble record with its signal figures, plus a cell ID and segment derived
 * from the preamble index. PreAmbleMap is a fixed-size array of per-preamble values that WiMax
 * uses for its preamble header and data columns.
 */
namespace RalraTor
{
    public class PreAmble
    {
        public byte index;                      // index of this preamble
        public ushort frequency_offset;         // offset to expected center 
        public double cinr;                     // carrier to interference plus noise ratio 
        public double rssi;                     // received signal strength indicator
        public bool Updated;
        public uint IdleCount;
        public int CellID;
        public int Segment;

        public PreAmble()
        {
            // Index 255 marks an unset record and derives cell ID 159 and segment 0.
            this.index = 255;
            this.CellID = GetCellID(index);
            this.Segment = GetSegment(index);
            this.frequency_offset = 0;
            this.cinr = 0;
            this.rssi = 0; 
            this.Updated = false;
            this.IdleCount = 0;
        }

        public PreAmble(PreAmble pa)
        {
            this.index = pa.index;
            // The cell ID and segment are recomputed from the copied index rather than copied from
            // pa.
            this.CellID = GetCellID(index);
            this.Segment = GetSegment(index);
            this.frequency_offset = pa.frequency_offset;
            this.cinr = pa.cinr;
            this.rssi = pa.rssi;
            this.Updated = pa.Updated;
            this.IdleCount = pa.IdleCount;
        }

        private int GetCellID(int index)
        {
            // Below 96, the index splits into cell ID index % 32 and segment index / 32 (0 to 2),
            // so 70 gives cell 6, segment 2. From 96 up, the cell ID is index - 96 and the segment
            // is that cell ID % 3, so 100 gives cell 4, segment 1.
            if (index < 96)
                return (index % 32);
            return (index - 96);
        }

        private int GetSegment(int index)
        {
            if (index < 96)
                return (index / 32);
            else
                return (GetCellID(index) % 3);
        }
    }

    public class PreAmbleMap
    {
        public double[] map;

        public PreAmbleMap()
        {
            // This length sets how many preamble columns WiMax writes in the header and in each
            // WiMax line.
            map = new double[114];
        }
    }
}
