namespace solreVan.Publishing.VersionOne.Models
{
    /// <summary>
    /// The editor a field gets; stored by name in the field settings. Anything else is single-line text.
    /// </summary>
    public enum FieldType
    {
        SingleLine = 0,
        CheckBox,
        Date,
        RichText,
        Number,
        Dropdown
    }
}
