namespace solreVan.Publishing.Jira.Models
{
    /// <summary>
    /// Kind of a field; stored by name and read back with Enum.Parse.
    /// </summary>
    public enum FieldType
    {
        Text,
        TextArea,
        Date,
        SingleSelect
    }
}
