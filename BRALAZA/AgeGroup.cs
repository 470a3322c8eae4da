/*
 * Two age groups with fixed integer codes: Adult 0, Child 1.
 */
namespace BRALAZA
{
    public enum AgeGroup
    {
        Adult = 0,
        Child = 1,
    }
}
