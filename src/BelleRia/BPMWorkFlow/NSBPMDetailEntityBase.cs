/*
 * Base for detail rows of a BPM task, carrying only the owning TaskID and a TermID as plain
 * properties.
 */
namespace BelleRia.BPMWorkFlow
{
    public class NSBPMDetailEntityBase
    {
        private int _taskID;
        private int _termID;

        public int TaskID
        {
            get { return _taskID; }
            set { _taskID = value; }
        }


        public int TermID
        {
            get { return _termID; }
            set { _termID = value; }
        }
    }
}
