/*
 * Describes the fields a case submission form offers, each built once in the constructor with a
 * field type, internal name, display label and DisplayOrder. A field appears on the submission
 * screen only if its name is in the fixed list that ShowInSubmissionScreenFields returns. The
 * due-time dropdown gets its choices from GetTimeAcceptedValues. Three string-keyed dictionaries
 * start empty for callers to fill with project owners, per-project user mappings and default
 * active statuses per category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using solreVan.Publishing.Contracts.Adapter;

namespace A
{
    class FogBugzIncidentInfo
    {
        public FogBugzIncidentInfo()
        {
            // The three dictionaries are created empty here so callers can add entries without a
            // null check; nothing in this class fills them.
            this.ProjectOwners = new Dictionary<string, string>();
            this.ProjectWorkflowRules = new Dictionary<string, List<UserMapping>>();
            this.CategoryDefaultActiveStatuses = new Dictionary<string, string>();            
            // Project and Category are marked as foundation fields with dependent fields and never
            // consult the submission list, so their ShowInSubmissionScreen keeps the Field
            // default.
            Project = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixProject", DisplayName = "Project", IsFoundationField = true, DisplayOrder = 1, HasDependentFields = true };
            Category = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixCategory", DisplayName = "Type", DisplayOrder = 5, HasDependentFields = true, IsFoundationField = true };
            // Only the five names in ShowInSubmissionScreenFields make a field visible. Area,
            // Milestone, AssignTo, Priority and Correspondent are therefore shown, and every field
            // from ParentCase onward gets false.
            Area = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixArea", DisplayName = "Area", DisplayOrder = 10, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixArea") };
            Milestone = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixFixFor", DisplayName = "Milestone", DisplayOrder = 20, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixFixFor") };

            AssignTo = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixAssignedTo", DisplayName = "Assign To", DisplayOrder = 40, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixAssignedTo") };
            Priority = new Field() { FieldType = FieldType.Dropdownlist, Name = "ixPriority", DisplayName = "Priority", DisplayOrder = 50, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixPriority") };
            Correspondent = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "sEmailCC", DisplayName = "Correspondent", DisplayOrder = 60, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("sEmailCC") };
            ParentCase = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "ixBugParent", DisplayName = "Parent Case ID", DisplayOrder = 70, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixBugParent") };
            Subcases = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "ixBugChildren", DisplayName = "SubCases", DisplayOrder = 80, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixBugChildren") };
            DueDate = new Field() { FieldType = FieldType.Date, Name = "dt", DisplayName = "Due date", DisplayOrder = 90, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("dt") };
            // DueTime is the only field given a fixed set of choices at construction: the 49
            // entries from GetTimeAcceptedValues.
            DueTime = new Field() { FieldType = FieldType.Dropdownlist, Name = "dtDueTime", DisplayName = "Due time", AcceptedValues = this.GetTimeAcceptedValues(), DisplayOrder = 100, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("dtDueTime") };
            Estimate = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "hrsOrigEst", DisplayName = "Estimate (Hours)", DisplayOrder = 110, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("hrsOrigEst") };
            Tag = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "ixTag", DisplayName = "Tags", DisplayOrder = 120, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixTag") };
            Version = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "sVersion", DisplayName = "Version", DisplayOrder = 130, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("sVersion") };
            Computer = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "sComputer", DisplayName = "Computer", DisplayOrder = 140, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("sComputer") };
            ProjectBacklogOrder = new Field() { FieldType = FieldType.MultiValueTextbox, Name = "ixBacklog", DisplayName = "Backlog Order", DisplayOrder = 150, ShowInSubmissionScreen = this.ShowInSubmissionScreenFields.Contains("ixBacklog") };
                        
        }

        /// <summary>
        /// Builds a new list on every get, so a caller who changes the returned list never affects
        /// later reads or the constructor's checks.
        /// </summary>
        protected List<string> ShowInSubmissionScreenFields
        {
            get {
                List<string> _fields = new List<string>();
                _fields.Add("ixArea");
                _fields.Add("ixFixFor");
                _fields.Add("ixPriority");
                _fields.Add("ixAssignedTo");
                _fields.Add("sEmailCC");
                return _fields;
            }
        }

        public Field Project { get; set; }
        public Field Area { get; set; }
        public Field Milestone { get; set; }
        public Field Category { get; set; }
        public Field AssignTo { get; set; }
        public Field Correspondent { get; set; }
        public Field Priority { get; set; }
        public Field ParentCase { get; set; }
        public Field Subcases { get; set; }
        public Field DueDate { get; set; }
        public Field DueTime { get; set; }
        public Field Estimate { get; set; }
        /// <summary>
        /// Tag alone has a private setter, so only this class can replace it, while callers may
        /// swap any other field.
        /// </summary>
        public Field Tag { get; private set; }
        public Field Version { get; set; }
        public Field Computer { get; set; }
        public Field ProjectBacklogOrder { get; set; }
        public Dictionary<string, string> ProjectOwners { get; set; }
        public Dictionary<string, List<UserMapping>> ProjectWorkflowRules { get; set; }
        public Dictionary<string, string> CategoryDefaultActiveStatuses { get; set; }

        /// <summary>
        /// Builds the due-time choices from one empty entry plus two entries per hour, for 48 times
        /// and 49 entries in all.
        /// </summary>
        private List<AcceptedValue> GetTimeAcceptedValues()
        {
            /* An empty entry, then 12:00 AM to 11:30 PM with 30 minute gap.*/
            List<AcceptedValue> times = new List<AcceptedValue>();
            times.Add(new AcceptedValue() { Id = string.Empty, Value = string.Empty });
            for (var i = 0; i < 24; i++)
            {
                var ts = new TimeSpan(i, 0, 0);
                // Id is the time of day's tick count as a string, and Value is that time formatted
                // on a 12-hour clock with the current culture. For example, i = 0 gives Id "0" and
                // Value "12:00 AM".
                times.Add(new AcceptedValue() { Id = ts.Ticks.ToString(), Value = new DateTime(ts.Ticks).ToString("hh:mm tt") });

                // For i = 1 the half-hour entry gets Id 54000000000 (5400 seconds times ten
                // million ticks per second) and Value "01:30 AM".
                ts = new TimeSpan(i, 30, 0);
                times.Add(new AcceptedValue() { Id = ts.Ticks.ToString(), Value = new DateTime(ts.Ticks).ToString("hh:mm tt") });
            }

            return times;
        }

    }
}
