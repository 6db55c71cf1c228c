/*
 * Five change kinds; Batch sits beside single property, element and position changes.
 */
namespace Brarozo.Shell.Services.Undo
{
    public enum ChangeType
    {
        ChangeProperty,
        AddElement,
        RemoveElement,
        ChangePosition,
        Batch
    }
}
