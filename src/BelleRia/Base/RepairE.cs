/*
 * Wraps one string, project, in a get/set property; it stays null until assigned and is stored
 * unchecked.
 */
namespace BelleRia.Base
{
    public class RepairE
    {
        /// <summary>
        /// 修改数据对象
        /// </summary>
        private string _project;
        public string project
        {
            get
            {
                return _project;
            }
            set
            {
                _project = value;
            }
        }
    }
}
