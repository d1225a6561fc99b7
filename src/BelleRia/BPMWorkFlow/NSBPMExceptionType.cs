/*
 * Declares the BPM workflow exception type enum, which has no members.
 */
namespace BelleRia.BPMWorkFlow
{
    public enum NSBPMExceptionType
    {
    }
}
