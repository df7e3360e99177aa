namespace cysafen
{
    // Property names of TimeOffPolicySet's computed columns (the sDbColumn of their property
    // descriptors, switched on in Get/SetPropertyObjectValue).
    public static class TimeOffPoliciesFields
    {
        public const string Employee_Property = "Employee_Property";
        public const string Reason_Property = "Reason_Property";
        public const string AvailableHours_Property = "AvailableHours_Property";
        public const string EarnHours_Property = "EarnHours_Property";
        public const string EarnPeriod_Property = "EarnPeriod_Property";
        public const string ResetAt_Property = "ResetAt_Property";
        public const string CarryOverHours_Property = "CarryOverHours_Property";
        public const string DoNotExceedHours_Property = "DoNotExceedHours_Property";
        public const string OverdraftHours_Property = "OverdraftHours_Property";
        public const string Notes_Property = "Notes_Property";
    }
}
