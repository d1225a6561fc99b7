/*
 * Row entity for WF_SubProgress: one user's activity on one step within a progress.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 流程的活动步骤（WF_SubProgress）
    /// </summary>
    [Table("WF_SubProgress")]
    public class ESubProgress
    {
        /// <summary>
        /// StartDate takes the local clock at construction, so an insert records creation time
        /// unless it is overwritten. DealDate is not initialised and stays DateTime.MinValue until
        /// it is set.
        /// </summary>
        public ESubProgress() { Advice = ""; WakeUserID = ""; StartDate = DateTime.Now; }
        public long ID { get; set; }
        public long ProgressID { get; set; }
        public long SubProgressID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public long UserID { get; set; }
        /// <summary>OperatorStatusType</summary>
        public int OperatorStatus { get; set; }
        public string Advice { get; set; }
        public long MessageID { get; set; }
        public string WakeUserID { get; set; }
        public long WakeCount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DealDate { get; set; }
        /// <summary>第1位：已阅读</summary>
        public int Flag { get; set; }
    }
}
