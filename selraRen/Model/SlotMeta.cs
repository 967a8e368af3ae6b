/*
 * Derives a slot's visibility and readonly state from its metadata bits and attributes, with the
 * Hidden bit overriding any Visibility attribute.
 */
namespace selraRen.Model
{
    public static class SlotAttributes
    {
        public static bool IsReadonly(this NeeSlot slot) => SlotMeta.IsFlagOn(SlotMeta.Flags.Readonly, slot.metaData);

        public static bool IsHidden (this NeeSlot slot) => SlotMeta.IsFlagOn(SlotMeta.Flags.Hidden, slot.metaData);

        public static SlotVisibility Visibility (this NeeSlot slot)
        {
            if (IsHidden(slot))
            {
                return SlotVisibility.Hidden;
            }

            // The Visibility attribute must hold a string; unknown text maps to Normal.
            return slot.Attributes.Contains("Visibility", out string textValue) ? ParseVisibility(textValue) : SlotVisibility.Normal;
        }

        public static bool IsNullable(this NeeSlot slot) => ValueHelper.IsNullable(slot.definition);

        static SlotVisibility ParseVisibility(string textValue) => textValue.ToLower() switch
                                                                                    {
                                                                                        "everywhere" => SlotVisibility.High,
                                                                                        "nowhere" => SlotVisibility.Hidden,
                                                                                        "normal" => SlotVisibility.Normal,
                                                                                        _ => SlotVisibility.Normal,
                                                                                    };

    }

    static class SlotMeta
    {
        internal enum Flags
        {
            Hidden = 0b_00000000_00000000_00000000_00000001,
            Readonly = 0b_00000000_00000000_00000000_00000011,
        }

        internal static bool IsFlagOn (SlotMeta.Flags flag, uint metaValues)
        {
            // The flag's value is used as a bit position, not a mask: Hidden (1) tests 1 << 1 = 2
            // and Readonly (3) tests 1 << 3 = 8.
            int oppositeBitMask = 1 << (int) flag;
            return (oppositeBitMask & metaValues) == oppositeBitMask;
        }
    }
}
