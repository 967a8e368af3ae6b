using Framework.Serialization;

namespace selraRen.Model
{
    /// <summary>
    /// Markers of the forms that the tag and move notations write and read.
    /// </summary>
    internal static class Form
    {
        public const DataMarker MoveMarker = DataMarker.ObjectIdsData;
        public const DataMarker ValueMarker = DataMarker.TagValue;
        public const DataMarker ElementMarker = DataMarker.SetOfTags;
        public const DataMarker TagMarker = DataMarker.Tag;
    }
}
