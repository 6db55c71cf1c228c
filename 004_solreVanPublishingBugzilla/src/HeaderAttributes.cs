namespace solreVan.Publishing.Bugzilla
{
  /// <summary>
  /// Names of the HTTP response headers the adapter reads.
  /// </summary>
  public static class HeaderAttributes
  {
    public const string Location = "Location";
  }
}
