/*
 * Cascades list choices between fields: when a primary field's selected value matches a rule, the
 * secondary field's accepted values and list id come from that rule's lookup list, and its value
 * is restored from the attached field of the same name or set to null. IsDependentField tells
 * whether a field is the secondary field of any rule.
 */
using System.Collections.ObjectModel;
using System.Linq;
using solreVan.Publishing.Hpqc.ViewModels;

namespace solreVan.Publishing.Hpqc.Models
{
    internal class FieldModel
    {
        public static void SetRuleFields(FieldViewModel item, Collection<DependenceRule> DependenceRules, ObservableCollection<FieldViewModel> Fields, Collection<Field> attachedFields)
        {
            if (item != null)
            {
                if (DependenceRules != null)
                {
                    foreach (var rule in DependenceRules.Where(dependenceRule => dependenceRule.PrimaryField.Name == item.Name))
                    {
                        // The item's value is read dynamically and its ID compared with
                        // PrimaryValue, so a null value selects a rule whose PrimaryValue is null;
                        // SingleOrDefault throws if two rules share that value.
                        var matchingRule = rule.MatchingRules != null
                            ? rule.MatchingRules.SingleOrDefault(match => match.PrimaryValue == (((dynamic)item.Value) != null ? ((dynamic)item.Value).ID : null))
                            : null;

                        if (matchingRule != null)
                        {
                            var dependentField = Fields.SingleOrDefault(field => field.Name == rule.SecondaryField.Name);
                            // Secondary fields absent from Fields are skipped.
                            if (dependentField == null)
                                continue;
                            dependentField.AcceptedValues = new ObservableCollection<NameIDValue>(matchingRule.SecondaryList.ToNameIDValueCollection());
                            dependentField.ListID = matchingRule.SecondaryList.ListId;

                            var attachedField = attachedFields != null ? attachedFields.SingleOrDefault(field => field.Name == dependentField.Name) : null;

                            // An attached ID outside the new list gives null, e.g. values "A","B"
                            // with attached "C".
                            dependentField.Value = attachedField != null
                                ? dependentField.AcceptedValues.SingleOrDefault(value => value.ID == (((dynamic)attachedField.Value) != null ? ((dynamic)attachedField.Value).ID : null))
                                : null;
                        }
                    }
                }
            }
        }

        public static bool IsDependentField(FieldViewModel item, Collection<DependenceRule> DependenceRules)
        {
            // Unlike SetRuleFields, item must not be null here.
            if (DependenceRules != null)
                return DependenceRules.Any(rule => rule.SecondaryField.Name == item.Name);

            return false;
        }
    }
}
