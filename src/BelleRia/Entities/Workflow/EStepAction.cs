/*
 * Row entity for WF_StepAction, identified within a flow step by FlowID, StepID and ActionID.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 步骤流转动作（WF_StepAction）
    /// </summary>
    [Table("WF_StepAction")]
    public class EStepAction
    {
        /// <summary>
        /// ActionFlag and Relationship default to the character '0', which the Relationship comment
        /// reads as serial. ObjectFactory binds char properties as SQL Char parameters holding
        /// their string form.
        /// </summary>
        public EStepAction() { ActionName = ""; ActionFlag = '0'; Relationship = '0'; BusinessStatus = ""; }
        public long ID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public long ActionID { get; set; }
        public string ActionName { get; set; }
        /// <summary>动作标示 ActionFlagType</summary>
        public char ActionFlag { get; set; }
        /// <summary>'0' 串行，'1' 并行</summary>
        public char Relationship { get; set; }
        /// <summary>跳转步骤（ChangeStatus 时为改变后的状态）</summary>
        public long JumpStep { get; set; }
        public int ActionType { get; set; }
        /// <summary>执行后业务单据的状态</summary>
        public string BusinessStatus { get; set; }
    }
}
