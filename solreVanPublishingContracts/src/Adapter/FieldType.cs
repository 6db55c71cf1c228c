namespace solreVan.Publishing.Contracts.Adapter
{
    /// <summary>
    /// The kind of a tracker field. Each tracker names its kinds its own way; names of the same
    /// kind share one value, so the generic dialog's templates and defaults treat them alike.
    /// </summary>
    public enum FieldType
    {
        Unspecified = 0,

        // single-line text
        TXT = 1,
        Text = TXT,
        TextField = TXT,
        MultiValueTextbox = TXT,

        // multi-line text
        TXTBLG = 2,
        MultilineField = TXTBLG,
        MSTR = 3,

        // one choice from a list
        DDICTXT = 4,
        PickList = DDICTXT,
        Enum = DDICTXT,
        Dropdownlist = DDICTXT,
        DropDown = DDICTXT,
        DropDownWithMandatoryValue = DDICTXT,

        // several choices from a list
        MDDLIST = 5,
        MultiSelect = MDDLIST,

        DATE = 6,
        Date = DATE,
        DateField = DATE,

        TIME = 7,

        INTEGER = 8,
        Number = INTEGER,
        NumberField = INTEGER,
        DecimalNumber = INTEGER,

        LINK = 9,
        HyperLink = LINK,

        CheckBox = 10
    }
}
