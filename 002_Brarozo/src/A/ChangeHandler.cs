namespace A
{
    /// <summary>
    /// A change was seen on sender; changed tells whether the tracked object now differs from
    /// where tracking started.
    /// </summary>
    internal delegate void ChangeHandler(object sender, bool changed);
}
