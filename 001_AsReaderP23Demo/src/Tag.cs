using AsReaderP252B;

namespace AsReaderP23_Demo
{
    /// <summary>
    /// One row of the tag grid: a tag identified by PC and EPC, with its latest reading.
    /// </summary>
    public class Tag
    {
        public int Index { get; set; }
        public TagData TagData { get; set; }
        public int Count { get; set; }
        public int TotalCount { get; set; }
        public bool IsCheck { get; set; }

        public Tag()
        {
        }

        public Tag(int index, TagData tagData, int count, int totalCount)
        {
            Index = index;
            TagData = tagData;
            Count = count;
            TotalCount = totalCount;
        }
    }
}
