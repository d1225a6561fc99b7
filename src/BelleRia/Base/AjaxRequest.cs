/*
 * Carries one integer, SubDBConfigID, for a request; the property reads and writes its backing
 * field with no range check.
 */
namespace BelleRia.Base
{
    public class AjaxRequest
    {
        private int _SubDBConfigID;
        /// <summary>
        /// 切分区域ID
        /// </summary>
        public int SubDBConfigID
        {
            get
            {
                return _SubDBConfigID;
            }
            set
            {
                _SubDBConfigID = value;
            }
        }
    }
}
