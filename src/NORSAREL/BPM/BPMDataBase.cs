namespace BelleRia.BPMWorkFlow
{
    public class BPMDataBase
    {
    }
}
