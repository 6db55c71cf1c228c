namespace A
{
    /// <summary>
    /// One workflow rule of a FogBugz project (the adapter's UserMapping): for a status, whom a new
    /// case is assigned to, and whether that assignee is forced.
    /// </summary>
    class UserMapping
    {
        public string WorkflowRuleId { get; set; }
        public string WorkflowId { get; set; }
        public string Status { get; set; }
        public string Action { get; set; }
        public string AssignTo { get; set; }
        public string PersonAssignTo { get; set; }
        public bool ForceAssignTo { get; set; }
    }
}
