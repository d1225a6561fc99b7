namespace BelleRia.Business.Workflow
{
    public enum StepFlagType : short { Unknown = 0 }
    public enum ActionFlagType : short { Unknown = 0 }
    public enum OperatorStatusType : short { Unknown = 0 }
    public enum ProgressStatusType : short { Unknown = 0 }
    public enum StepActionType : short { begins = 0 }
}
