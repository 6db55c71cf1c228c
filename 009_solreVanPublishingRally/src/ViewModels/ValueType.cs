namespace solreVan.Publishing.Rally.ViewModels {
  using System;

  /// <summary>
  /// The value type: requirement or test case.
  /// </summary>
  internal enum ValueType {
    /// <summary>
    /// Kind of value being handled: requirement or test case.
    /// </summary>
    Requirement,
    TestCase
  }
}
