/*
 * Data object for a segment configuration row with a numeric DbId and a PrecinctId string;
 * PrecinctId reads and writes the _projectDbId field.
 */
namespace BelleRia.Business.PrecinctSegment
{
    /// <summary>
    /// 分段配置数据实体
    /// </summary>
    public class PrecinctSegmentModel
    {
        private long _db_id;

        public long DbId
        {
            get { return _db_id; }
            set { _db_id = value; }
        }


        private string _projectDbId;

        public string PrecinctId
        {
            get { return _projectDbId; }
            set { _projectDbId = value; }
        }
    }
}
