namespace WeltaTix.Converters
{
    /// <summary>
    /// The font glyph shown for an enum value, read by FacilityTypeToTextConverter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string glyph)
        {
            Glyph = glyph;
        }

        public string Glyph { get; }
    }
}
