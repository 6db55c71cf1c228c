namespace A {
    /// <summary>
    /// The outcome of the licence check.
    /// </summary>
    internal enum SF : int {
        /// <summary>Not activated.</summary>
        A,
        /// <summary>Valid.</summary>
        C,
        /// <summary>Free licence expires within 7 days.</summary>
        D,
        /// <summary>Free licence expired.</summary>
        E,
        /// <summary>Pro licence expires within 30 days.</summary>
        F,
        /// <summary>Pro licence expired.</summary>
        G,
        /// <summary>The licence file is not a licence signed with the program's key.</summary>
        H,
        /// <summary>The licence was made for another computer.</summary>
        I,
        /// <summary>The activation code differs from the licence's.</summary>
        J,
        /// <summary>No licence file.</summary>
        K,
        /// <summary>The licence service has deactivated this computer.</summary>
        L,
        /// <summary>The check failed with an error.</summary>
        N,
        /// <summary>The licence service refused the activation code.</summary>
        O,
        /// <summary>The activation code is on too many computers.</summary>
        P
    }
}
