/*
 * Lists the kinds of Rally field value; the view template selectors pick an editor from these.
 */
using System;
using System.Collections.Generic;

namespace solreVan.Publishing.Rally.Models {
  #region Enums

  /// <summary>
  /// Rally field type.
  /// </summary>
  public enum FieldType {
    Boolean,
    Date,
    Decimal,
    DropDownList,
    List,
    Chooser,
    Integer,
    String,
    Text,
    WebLink
  }
  #endregion
}
