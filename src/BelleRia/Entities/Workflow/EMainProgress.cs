/*
 * Maps one WF_MainProgress row for the entity factory, with one property per column.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 流程实例（WF_MainProgress）
    /// </summary>
    [Table("WF_MainProgress")]
    public class EMainProgress
    {
        /// <summary>
        /// A new instance starts with an empty Title, status Wait (1) and BeginDate at the local
        /// current time. EndDate stays DateTime.MinValue until it is set.
        /// </summary>
        public EMainProgress() { Title = ""; ProgressStatus = (short)Business.Workflow.ProgressStatusType.Wait; BeginDate = DateTime.Now; }
        public long ID { get; set; }
        public long ProgressID { get; set; }
        public long FlowID { get; set; }
        public long BusinessID { get; set; }
        public string Title { get; set; }
        public long Writer { get; set; }
        public long PassDays { get; set; }
        /// <summary>ProgressStatusType</summary>
        public short ProgressStatus { get; set; }
        public long CurrentStep { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
