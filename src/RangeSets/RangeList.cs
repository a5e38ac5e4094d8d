using System.Collections.Generic;

namespace RangeSets
{
    /// <summary>Address ranges in ascending order; overlapping and adjacent ranges are joined.</summary>
    internal class RangeList
    {
        internal struct RangeEntry
        {
            public uint Start;
            public uint Length;
        }

        public List<RangeEntry> ranges;

        public RangeList()
        {
            ranges = new List<RangeEntry>();
        }

        public void Add(uint start, uint length)
        {
            ulong end = (ulong)start + length;
            int index = 0;
            while (index < ranges.Count && (ulong)ranges[index].Start + ranges[index].Length < start)
            {
                index++;
            }
            while (index < ranges.Count && ranges[index].Start <= end)
            {
                if (ranges[index].Start < start)
                {
                    start = ranges[index].Start;
                }
                if ((ulong)ranges[index].Start + ranges[index].Length > end)
                {
                    end = (ulong)ranges[index].Start + ranges[index].Length;
                }
                ranges.RemoveAt(index);
            }
            RangeEntry range = new RangeEntry();
            range.Start = start;
            range.Length = (uint)(end - start);
            ranges.Insert(index, range);
        }
    }
}
