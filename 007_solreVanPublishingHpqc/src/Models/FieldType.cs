namespace solreVan.Publishing.Hpqc.Models
{
    /// <summary>
    /// Kind of a defect field, named as the server's field customization gives it; stored by name
    /// and read back with Enum.Parse.
    /// </summary>
    public enum FieldType
    {
        String,
        Memo,
        Number,
        Date,
        DateTime,
        LookupList,
        UsersList,
        Reference
    }
}
