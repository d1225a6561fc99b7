namespace BelleRia.Business.Workflow
{
    /// <summary>步骤标示（WF_FlowStep.StepFlag）</summary>
    public enum StepFlagType : short { Unknown = 0, Begin = 1, Middle = 2, End = 3 }

    /// <summary>流转动作标示（WF_StepAction.ActionFlag）：'2'/'3' 提交到 JumpStep（'3' 不可退回），'5' 强制完成；
    /// FlowStep 以 Reject/GoBack 称提交的两种</summary>
    public enum ActionFlagType : short
    {
        Unknown = 0, ChangeStatus = 1, GoForward = 2, GoForwardNoBack = 3, Repeat = 4, FinishFlow = 5,
        /// <summary>
        /// Reject and GoBack share the values 2 and 3 with GoForward and GoForwardNoBack, so
        /// filters built from either pair ask for the same flags.
        /// </summary>
        Reject = 2, GoBack = 3
    }

    /// <summary>活动步骤状态（WF_SubProgress.OperatorStatus）：1-3 办理中，4 完成，5 中断，6 重新开始</summary>
    public enum OperatorStatusType : short
    {
        None = 0, Unknown = 0, Wait = 1,
        /// <summary>
        /// Finish/Ok share 4 and Stop/Next share 5, so queries that use Next also match stopped
        /// rows.
        /// </summary>
        Finish = 4, Ok = 4, Stop = 5, Next = 5, Repeat = 6
    }

    /// <summary>流程状态（WF_MainProgress.ProgressStatus）：5 完成</summary>
    public enum ProgressStatusType : short { Wait = 1, Run = 2, Hasten = 3, Pause = 4, Finish = 5, Cancel = 6 }

    /// <summary>Activity 查询 WF_StepAction.ActionFlag 时用的名称（与 ActionFlagType 同值）</summary>
    public enum StepActionType : short { end = 2, stop = 3, begins = 4 }
}
