/*
 * Turns Rally attribute metadata into a Field model for a submission form, and loads users as
 * name/reference pairs. GetField reads the attribute's flags, then calls GetFieldType, passing
 * whether any allowed values exist. From the resulting type it fills AcceptedValues for drop-downs
 * or gives web links an empty WebLink value. GetUsers returns whatever a User query yields, or an
 * empty collection when the query fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using solreVan.Publishing.Rally.Models;
using Rally.RestApi;
using Rally.RestApi.Response;

namespace solreVan.Publishing.Rally
{
    internal partial class RallyServiceAdapter
    {
		#region Static Methods

		/// <summary>
		/// Convert a <see cref="DynamicJsonObject"/> into a <see cref="Field"/>
		/// </summary>
		/// <param name="fieldObject">Instance of <see cref="DynamicJsonObject"/> to convert</param>
		/// <returns>A <see cref="Field"/> created from the <see cref="DynamicJsonObject"/></returns>
		private static Field GetField(DynamicJsonObject fieldObject) {
			string fieldName = (string)fieldObject["ElementName"];
			bool isCustom = (bool)fieldObject["Custom"];
			Field field = new Field {
				FieldName = fieldName,
				DisplayName = (fieldObject["Name"]) == "Requirement" ? "User Story" : (string) fieldObject["Name"],
				IsRequired = (bool)fieldObject["Required"],
				IsCustom = isCustom,
				MaxLength = (int)fieldObject["MaxLength"],
				IsShowed = (bool)fieldObject["Required"] || (!SubmitionHiddenFields.Contains(fieldName) && !isCustom),
				AcceptedValues = new List<RefValue>()
			};

			dynamic allowedValues = fieldObject["AllowedValues"];
			// The allowed-value count only matters in the default branch of GetFieldType.
			field.Type = GetFieldType(field.FieldName, (string)fieldObject["AttributeType"], (allowedValues.Count > 0));
			if (field.Type == FieldType.DropDownList) {
				foreach (dynamic item in allowedValues) {
					// StringValue serves as both Ref and Name, so a chosen option is identified by
					// its literal text.
					field.AcceptedValues.Add(new RefValue {
						Ref = (string)item["StringValue"],
						Name = (string)item["StringValue"]
					});
				}
			} else if (field.Type == FieldType.WebLink) {
				field.Value = new WebLink();
			}

			return field;
		}

		/// <summary>
		/// Get the correct <see cref="FieldType"/> for a specific field.
		/// </summary>
		/// <param name="fieldName">Name of the <see cref="Field"/>.</param>
		/// <param name="fieldType">Type of the <see cref="Field"/>.</param>
		/// <param name="hasValueList">Whether or not this field has a list of possible values.</param>
		/// <returns>The <see cref="FieldType"/> of the field.</returns>
		private static FieldType GetFieldType(string fieldName, string fieldType, bool hasValueList) {
			// Upper-casing makes the match case-insensitive.
			switch (fieldType.ToUpper()) {
				case "BOOLEAN":
					return FieldType.Boolean;

				case "DATE":
					return FieldType.Date;

				case "DECIMAL":
					return FieldType.Decimal;

				case "INTEGER":
                case "QUANTITY":
					return FieldType.Integer;

				case "TEXT":
					return FieldType.Text;

				case "WEB_LINK":
					return FieldType.WebLink;
					
				case "OBJECT":
					// Requirement, TestCase and TestCaseResult references break out of the switch
					// and become Chooser.
					if (fieldName != "Requirement" && fieldName != "TestCase" && fieldName != "TestCaseResult") {
						return FieldType.DropDownList;
					}
					break;

				case "COLLECTION" :
				case "RATING" :
					// Tags becomes a List; any other collection or rating becomes a drop-down.
					if (fieldName == "Tags") {
						return FieldType.List;
					}
					return FieldType.DropDownList;

				case "STATE":
					return FieldType.DropDownList;

				default:
					// Unknown types become drop-downs when allowed values exist, otherwise plain
					// strings.
					if (hasValueList) {
						return FieldType.DropDownList;
					}

					return FieldType.String;
			}

			// Reached only through the OBJECT break.
			return FieldType.Chooser;
		}

	    private static Collection<RefValue> GetUsers(RallyRestApi api)
	    {
			Collection<RefValue> users = new Collection<RefValue>();

			Request request = new Request("User") {
				Fetch = new List<string> { "UserName" },
				Query = new Query(String.Empty)
			};

			QueryResult queryUserResult = api.Query(request);

			// A failed query still returns an empty collection rather than throwing.
			if (queryUserResult.Success) {
				foreach (var result in queryUserResult.Results) {
					var refValue = new RefValue {
						Name = result["_refObjectName"],
						Ref = result["_ref"]
					};

					users.Add(refValue);

				}
			}
	        return users;
	    }

		#endregion
	}
}
