/*
 * Declares an attribute for classes, members, interfaces and other targets that carries two
 * boolean flags, with warning 1591 about missing XML documentation suppressed around it.
 */
#pragma warning disable 1591

namespace RefitInternalGenerated
{
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Struct)]
    sealed class PreserveAttribute : global::System.Attribute 
    {
        /// <summary>
        /// Both fields stay false unless set where the attribute is applied.
        /// </summary>
        public bool AllMembers;
        public bool Conditional;
    }
}
#pragma warning restore 1591
