/*
 * Marker attribute with two public flags and no behavior, placed on the Refit implementation
 * classes; it may go on types, interfaces, delegates and members.
 */
namespace BeltaBexRefitInternalGenerated;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
[global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
sealed class PreserveAttribute : global::System.Attribute
{
    /// <summary>
    /// Both fields default to false and are set only as named arguments.
    /// </summary>
    public bool AllMembers;
    public bool Conditional;
}
