namespace A
{
    /// <summary>
    /// A change was seen on sender; changed tells whether the tracked object now differs from
    /// where tracking started.
    /// </summary>
    internal delegate void CH(object sender, bool changed);
}
