/*
 * Row entity for WF_StepUser, linking one user to one step of a flow through FlowID and StepID.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 步骤办理人（WF_StepUser）
    /// </summary>
    [Table("WF_StepUser")]
    public class EStepUser
    {
        public long ID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public long UserID { get; set; }
    }
}
