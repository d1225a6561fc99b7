/*
 * Lists the BPM action kinds a handler's ActionType holds, with power-of-two values after Unknow.
 */
namespace BelleRia.BPMWorkFlow
{
    public class Enums
    {

        public enum BPMActionType
        {
            Unknow=0,
            Post=1,
            Process=2,
            Approved=4,
            Save=8,
            SaveAsDraft = 16
        }
    }
}
