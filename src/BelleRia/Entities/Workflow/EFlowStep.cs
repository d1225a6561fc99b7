/*
 * Row entity for WF_FlowStep, tied to its flow by FlowID. StepName and WakeStatus start empty, so
 * any positional test on WakeStatus must allow a string shorter than two characters.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 工作流步骤（WF_FlowStep）
    /// </summary>
    [Table("WF_FlowStep")]
    public class EFlowStep
    {
        public EFlowStep() { StepName = ""; WakeStatus = ""; }
        public long ID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public string StepName { get; set; }
        /// <summary>步骤标示 StepFlagType</summary>
        public short StepFlag { get; set; }
        /// <summary>提醒方式：第1位=1 系统内部提醒，第2位=1 手机短信提醒</summary>
        public string WakeStatus { get; set; }
    }
}
