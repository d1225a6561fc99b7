/*
 * Carries one auxiliary parameter value as a plain data holder with no behaviour: a string ID and
 * display name fixed at construction, plus a type, a precinct and an integer value that callers
 * assign afterwards.
 */
namespace BelleRia.Ado
{
    /// <summary>
    /// 系统辅助参数值实体
    /// </summary>
    public class SystemParamValueEntity
    {
        /// <summary>
        /// 辅助参数值
        /// </summary>
        private string _paramvalueid;
        /// <summary>
        /// 辅助参数显示值
        /// </summary>
        private string _paramvaluename;
        /// <summary>
        /// 辅助参数类型
        /// </summary>
        private int _paramtypeid;
        /// <summary>
        /// 小区ID
        /// </summary>
        private int _precinctid;
        /// <summary>
        /// 辅助参数值（ADO）
        /// </summary>
        private int _adoparamvalue;


        /// <summary>
        /// Only the ID and display name are set here; ParamTypeID, PrecinctID and ParamValue keep
        /// the int default 0 until assigned.
        /// </summary>
        public SystemParamValueEntity(string paramvalueid, string paramvaluename)
        {
            this._paramvalueid = paramvalueid;
            this._paramvaluename = paramvaluename;
        }
        public string ParamValueID
        {
            get { return _paramvalueid; }
            set { _paramvalueid = value; }
        }
        public string ParamValueName
        {
            get { return _paramvaluename; }
            set { _paramvaluename = value; }
        }
        public int ParamTypeID
        {
            get { return _paramtypeid; }
            set { _paramtypeid = value; }
        }
        public int PrecinctID
        {
            get { return _precinctid; }
            set { _precinctid = value; }
        }
        /// <summary>
        /// Backed by its own int field, separate from the string ParamValueID, so setting one
        /// leaves the other unchanged.
        /// </summary>
        public int ParamValue
        {
            get { return _adoparamvalue; }
            set { _adoparamvalue = value; }
        }
    }
}
