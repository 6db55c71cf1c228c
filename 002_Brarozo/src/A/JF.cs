namespace A {
    /// <summary>
    /// The kind of licence: A none, B pro (an activation code's licence, bound to this computer),
    /// C free (the account's licence).
    /// </summary>
    internal enum JF : int {
        A = 0,
        B = 1,
        C = 2
    }
}
