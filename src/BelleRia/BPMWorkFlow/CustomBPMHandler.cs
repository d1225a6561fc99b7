/*
 * Serves as the base for per-process workflow handlers: a subclass overrides the virtual hooks,
 * where each Before* hook returns true to let an operation go on and the matching action hook
 * returns a message string. The default bodies allow everything and return empty strings, and
 * StepBtachApproved treats an empty string from StepApproved as leave to run Approved. Callers set
 * task, step and action-type state through properties before calling hooks or helpers. StepID in
 * particular must be set before the update overloads that write step rows, which send their
 * statements to the BPM database in one batch.
 */
using System.Data.SqlClient;
using BelleRia.Base;


namespace BelleRia.BPMWorkFlow
{
    public class CustomBPMHandler
    {
        public string processName;
        protected int taskID;
        private bool fromBPM;

        private int _stepID;
        private string _stepName;


        private Enums.BPMActionType actionType;

        /// <summary>
        /// Overloads without a task id leave taskID at 0, those without aFromBPM leave FromBPM
        /// false, and only the (tid, aProcessName) overload can leave processName null.
        /// </summary>
        public CustomBPMHandler()
        {
            processName = "";
        }
        public CustomBPMHandler(bool aFromBPM)
        {
            processName = "";
            FromBPM = aFromBPM;
        }
        public CustomBPMHandler(int tid)
        {
            taskID = tid;
            processName = "";
        }
        public CustomBPMHandler(int tid,bool aFromBPM)
        {
            taskID = tid;
            processName = "";
            FromBPM = aFromBPM;
        }
        public CustomBPMHandler(int tid, string aProcessName)
        {
            taskID = tid;
            processName = aProcessName;
        }

        #region 属性
        public int TaskID
        {
            get { return taskID; }
            set { taskID = value; }
        }

        public bool FromBPM
        {
            get { return fromBPM; }
            set { fromBPM = value; }
        }
        public int StepID
        {
            get
            {
                return _stepID;
            }
            set
            {
                _stepID = value;
            }
        }
        public string StepName
        {
            get
            {
                return _stepName;
            }
            set
            {
                _stepName = value;
            }
        }
        public Enums.BPMActionType ActionType
        {
            get
            {
                return this.actionType;
            }
            set
            {
                this.actionType = value;
            }
        }
        #endregion

        #region 钩子
        public virtual bool BeforeRecedeRestart(bool fromBPM)
        {
            return true;
        }
        public virtual string RecedeRestart(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeReject(bool fromBPM)
        {
            return true;
        }
        public virtual string Reject(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeDelete(bool fromBPM)
        {
            return true;
        }
        public virtual string TaskDelete(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeJump(bool fromBPM, int[] fromStepIds, string toStepName)
        {
            return true;
        }
        public virtual string Jump(bool fromBPM, int[] fromStepIds, string toStepName)
        {
            return "";
        }

        public virtual string TaskDestroy(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeRecedeBack(int fromStepID, int[] toStepIDs)
        {
            return true;
        }
        public virtual string RecedeBack(bool fromBPM, int fromStepID, int[] toStepIDs)
        {
            return "";
        }

        public virtual string DoCustomBusiness(string TaskID, string StepID, string Method, string IsFinished, System.Xml.XmlDocument doc, string isSaved)
        {
            return "";
        }

        public virtual string PickBackRestart(bool fromBPM)
        {
            return "";
        }
        public virtual bool BeforePickBackRestart(bool fromBPM)
        {
            return true;
        }

        public virtual string Abort(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeAbort(bool fromBPM)
        {
            return true;
        }

        public virtual string Continue(bool fromBPM)
        {
            return "";
        }

        public virtual bool BeforeContinue(bool fromBPM)
        {
            return true;
        }

        public virtual bool BeforeApproved()
        {
            return true;
        }

        public virtual string Approved()
        {
            return "";
        }

        /// <summary>
        /// Runs the single-step hook first and goes on to Approved only when that hook returns null
        /// or empty and isTaskFinish is true, so a non-empty StepApproved message stops the chain
        /// and is returned as is. Example: StepApproved returns "" and isTaskFinish is true, so the
        /// result is whatever Approved returns.
        /// </summary>
        public virtual string StepBtachApproved(bool isTaskFinish, int stepid)
        {
            string result = string.Empty;

            result = StepApproved(stepid);
            if (string.IsNullOrEmpty(result))
            {
                if (isTaskFinish)
                {
                    result = Approved();


                }
            }
            return result;
        }
        public virtual string StepApproved(int stepid)
        {
            return "";
        }

        public virtual bool BeforeStepApproved(bool isBatchApproved, string Method, System.Xml.XmlDocument doc)
        {
            return true;
        }
        #endregion

        #region 帮助函数
        protected string GetStepName(int stepID)
        {
            return BPMUtility.GetStepName(stepID);
        }

        /// <summary>
        /// Looks each id up one at a time, keeping the input order; an empty array gives an empty
        /// array and a null array throws on Length.
        /// </summary>
        protected string[] GetStepNames(int[] stepIDs)
        {
            string[] s = new string[stepIDs.Length];
            for (int i = 0; i < stepIDs.Length; i++)
            {
                s[i] = BPMUtility.GetStepName(stepIDs[i]);
            }

            return s;
        }

        /// <summary>
        /// Uses the handler's taskID field rather than a parameter, so TaskID must be set first.
        /// </summary>
        protected System.Data.DataTable GetLastHumanStep(bool fromBPM)
        {
            return BPMUtility.GetLastHumanStep(fromBPM, taskID);
        }

        /// <summary>
        /// Passing -1 skips the database and reports success; any other value is written to the
        /// task row for TaskID, and the result is true only when DataSource.Execute returns code
        /// 100.
        /// </summary>
        public bool UpdateTaskAndStep(int UrgentLevel)
        {
            if (UrgentLevel == -1)
            {
                return true;
            }
            else
            {
                string sql = "update BPMInstTasks set UrgentLevel=@UrgentLevel where TaskID = @TaskID";
                BelleRia.Base.ParameterList paramlist = new BelleRia.Base.ParameterList();
                paramlist.addParameter("@UrgentLevel", System.Data.SqlDbType.Int, 0, UrgentLevel);
                paramlist.addParameter("@TaskID", System.Data.SqlDbType.Int, 0, TaskID);
                ReturnCode code = DataSource.Execute(new System.Data.SqlClient.SqlConnection(BPMUtility.BPMDBConnectionString), sql, paramlist);
                return code.Code == 100;
            }
        }
        /// <summary>
        /// 简易工作流  
        /// </summary>
        /// <param name="UrgentLevel">紧急等级 -1 不做操作 </param>
        /// <param name="stepAgreeActionType">步骤动作类型1为不需要做操作 2为继续 0为驳回</param>
        public bool UpdateTaskAndStep(int UrgentLevel,int stepAgreeActionType)
        {
            if (UrgentLevel == -1)
            {
                return true;
            }
            else
            {
                // Three statements go in one command: set the task's urgency, set AgreeActionType
                // on the step whose id is StepID, then stamp FinishAt and HandlerAccount 'admin'
                // on every still-open step of the task, but only if the task row already has
                // FinishAt set.
                string sql = "update BPMInstTasks set UrgentLevel=@UrgentLevel where TaskID = @TaskID";
                sql+=" update  BPMInstProcSteps set AgreeActionType=@AgreeActionType where StepID = @StepID";
                sql += " UPDATE BPMInstProcSteps SET FinishAt= GETDATE(),HandlerAccount='admin' WHERE TaskID=@TaskID " +
                    " AND FinishAt IS NULL AND EXISTS(SELECT 1 FROM BPMInstTasks WHERE TaskID=@TaskID AND FinishAt IS NOT NULL)";
                BelleRia.Base.ParameterList paramlist = new BelleRia.Base.ParameterList();
                paramlist.addParameter("@UrgentLevel", System.Data.SqlDbType.Int, 0, UrgentLevel);
                paramlist.addParameter("@TaskID", System.Data.SqlDbType.Int, 0, TaskID);
                paramlist.addParameter("@AgreeActionType", System.Data.SqlDbType.Int, 0, stepAgreeActionType);
                // StepID comes from the property, not an argument, so it must be assigned before
                // the call; left at 0, the step update targets StepID 0.
                paramlist.addParameter("@StepID", System.Data.SqlDbType.Int, 0, StepID);
                ReturnCode code = DataSource.Execute(new System.Data.SqlClient.SqlConnection(BPMUtility.BPMDBConnectionString), sql, paramlist);
                return code.Code == 100;
            }
        }
        /// <summary>
        /// 简易工作流
        /// </summary>
        /// <param name="stepAgreeActionType">-1为同意</param>
        public bool UpdateTaskAndStep(int UrgentLevel, int stepAgreeActionType,bool isFinish)
        {
            if (UrgentLevel == -1)
            {
                return true;
            }
            else
            {
                // Also stamps UpdateDateTime on the task; unlike the two-argument overload,
                // isFinish closes all open steps of the task without checking the task's own
                // FinishAt.
                string sql = "update BPMInstTasks set UrgentLevel=@UrgentLevel,UpdateDateTime=getdate() where TaskID = @TaskID ";
                if (isFinish)
                {
                    sql += " UPDATE BPMInstProcSteps SET FinishAt= GETDATE(),HandlerAccount='admin' WHERE TaskID=@TaskID AND FinishAt IS NULL ";
                }

                // Only values above 1 are written, so 1, 0 and the documented -1 leave
                // AgreeActionType unchanged; for example 2 updates the step and 1 does not.
                if (stepAgreeActionType > 1)
                {
                    sql += " update  BPMInstProcSteps set AgreeActionType=@AgreeActionType where StepID = @StepID";
                }

                BelleRia.Base.ParameterList paramlist = new BelleRia.Base.ParameterList();
                paramlist.addParameter("@UrgentLevel", System.Data.SqlDbType.Int, 0, UrgentLevel);
                paramlist.addParameter("@TaskID", System.Data.SqlDbType.Int, 0, TaskID);
                // Both step parameters are added in every case, whether or not the statement that
                // uses them was appended.
                paramlist.addParameter("@AgreeActionType", System.Data.SqlDbType.Int, 0, stepAgreeActionType);
                paramlist.addParameter("@StepID", System.Data.SqlDbType.Int, 0, StepID);
                ReturnCode code = DataSource.Execute(new System.Data.SqlClient.SqlConnection(BPMUtility.BPMDBConnectionString), sql, paramlist);
                return code.Code == 100;
            }
        }

        #endregion

    }
}
