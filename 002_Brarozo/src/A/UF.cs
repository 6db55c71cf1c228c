namespace A {
    /// <summary>
    /// The state of a check (the licence check, the update check): A running, B done.
    /// </summary>
    internal enum UF : int {
        A = 0,
        B = 1
    }
}
