namespace A
{
    /// <summary>
    /// The format upgrade of a publisher whose name is hidden (UpgradeFactory). Nothing else is
    /// known of it, so it runs no step of its own: the settings pass through unchanged.
    /// </summary>
    internal class XB : PublisherSettingsUpgrade
    {
    }
}
