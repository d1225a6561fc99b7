/*
 * Wraps one EFlowStep record and navigates the workflow around it by querying EStepUser and
 * EStepAction rows through Runtime.GetFactory(), keyed by the step's FlowID and StepID. Every
 * constructor leaves info non-null, and each navigation property runs a fresh query and builds new
 * wrappers. InActions and OutActions choose action flags by whether the step is a begin or end
 * step; AftSteps, PreSteps and BackSteps walk those arrays through each Action's AftStep or
 * CurrStep, dropping duplicates by Equals. save numbers a new step one past the highest StepID in
 * its flow.
 */
using System;
using System.Linq;
using BelleRia;

namespace BelleRia.Business.Workflow
{
    /// <summary>
    /// 任务步骤
    /// </summary>
    public class FlowStep
    {
        /// <summary>
        /// 任务步骤信息
        /// </summary>
        private BelleRia.Entities.Workflow.EFlowStep info;

        /// <summary>
        /// 构造
        /// </summary>
        public FlowStep()
        {
            info = new BelleRia.Entities.Workflow.EFlowStep();
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="flowId">任务</param>
        public FlowStep(long flowId, long stepId)
        {

            // A step is addressed by the pair of flow and step IDs, both concatenated into the
            // filter.
            String filter = "flowId = " + flowId + " and stepId=" + stepId;

            info = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EFlowStep), filter) as BelleRia.Entities.Workflow.EFlowStep;
            if (info == null)
            {
                // On a miss the FlowID is still recorded, so a later save numbers the new step
                // inside that flow.
                info = new BelleRia.Entities.Workflow.EFlowStep();
                info.FlowID = flowId;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="stepInfo">步骤信息</param>
        public FlowStep(BelleRia.Entities.Workflow.EFlowStep stepInfo)
        {

            info = stepInfo == null ? new BelleRia.Entities.Workflow.EFlowStep() : stepInfo;
        }

        /// <summary>
        /// 是否已保存
        /// </summary>
        public bool IsPersistent
        {
            // Only an ID above zero counts as stored; Users and Actions return null for a step
            // that is not.
            get { return info.ID > 0; }
        }

        /// <summary>
        /// 对象信息
        /// </summary>
        public BelleRia.Entities.Workflow.EFlowStep Info
        {
            get { return info; }
        }

        /// <summary>
        /// 步骤标示
        /// </summary>
        public StepFlagType Flag
        {
            get
            {
                // StepFlag is converted through its string form and parsed as Int16, so a
                // non-numeric or out-of-range value throws; the null branch yields 0 cast to
                // StepFlagType.
                int i = info != null ? Int16.Parse(info.StepFlag.ToString()) : 0;
                return (StepFlagType)i;
            }
        }

        /// <summary>
        /// 当前工作流任务
        /// </summary>
        public Flow CurrFlow
        {
            get
            {
                // Each read runs a new lookup and returns a new Flow; a FlowID with no row gives a
                // Flow wrapping an empty entity.
                return new Flow(info.FlowID);
            }
        }

        /// <summary>
        /// 是否为开始步骤
        /// </summary>
        public bool IsBegin { get { return Flag == StepFlagType.Begin; } }

        /// <summary>
        /// 是否为结束步骤
        /// </summary>
        public bool IsEnd { get { return Flag == StepFlagType.End; } }

        /// <summary>
        /// 是否为中间步骤
        /// </summary>
        public bool IsMiddle { get { return Flag == StepFlagType.Middle; } }

        /// <summary>
        /// 该步骤所关联的用户
        /// </summary>
        public StepUser[] Users
        {
            get
            {
                if (IsPersistent)
                {
                    // Rows are matched on both flowid and stepid because getMaxId numbers StepID
                    // per flow, so a StepID alone can repeat across flows.
                    String filter = "flowid=" + info.FlowID + " and stepid=" + info.StepID;
                    System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EStepUser), filter);
                    // Empty or missing results give null rather than an empty array, as in
                    // Actions.
                    if (list != null && list.Count > 0)
                    {
                        StepUser[] ary = new StepUser[list.Count];
                        for (int i = 0; i < list.Count; i++)
                        {
                            ary[i] = new StepUser(list[i] as BelleRia.Entities.Workflow.EStepUser);
                        }
                        return ary;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 该步骤下所有的流转
        /// </summary>
        public BelleRia.Business.Workflow.Action[] Actions
        {
            get
            {
                if (IsPersistent)
                {
                    String filter = "flowid=" + info.FlowID + " and stepid=" + info.StepID;
                    System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EStepAction), filter);
                    if (list != null && list.Count > 0)
                    {
                        BelleRia.Business.Workflow.Action[] ary = new BelleRia.Business.Workflow.Action[list.Count];
                        for (int i = 0; i < list.Count; i++)
                        {
                            ary[i] = new BelleRia.Business.Workflow.Action(list[i] as BelleRia.Entities.Workflow.EStepAction);
                        }
                        return ary;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 进入当前步骤的流转
        /// </summary>
        public BelleRia.Business.Workflow.Action[] InActions
        {
            get
            {
                String filter = "";
                // A begin step takes the actions that jump to it with GoForward; any other step
                // takes those that jump to it with Reject or GoBack. No IsPersistent check is made
                // here, so an unsaved step queries with whatever IDs its entity holds.
                if (IsBegin)
                {
                    // The flag values are cast to short and written as quoted items in the in
                    // list.
                    filter = "flowid=" + info.FlowID + " and jumpstep=" + info.StepID + " and actionFlag in ('" + (short)ActionFlagType.GoForward + "')";
                }
                else
                {
                    filter = "flowid=" + info.FlowID + " and jumpstep=" + info.StepID + " and actionFlag in ('" + (short)ActionFlagType.Reject + "','" + (short)ActionFlagType.GoBack + "')";
                }
                System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EStepAction), filter);
                if (list != null && list.Count > 0)
                {
                    BelleRia.Business.Workflow.Action[] ary = new BelleRia.Business.Workflow.Action[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        ary[i] = new BelleRia.Business.Workflow.Action(list[i] as BelleRia.Entities.Workflow.EStepAction);
                    }
                    return ary;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 离开当前步骤的流转
        /// </summary>
        public BelleRia.Business.Workflow.Action[] OutActions
        {
            get
            {
                String filter = "";
                // An end step takes its own GoForward actions; any other step takes its own Reject
                // and GoBack actions.
                if (IsEnd)
                {
                    filter = "flowid=" + info.FlowID + " and stepid=" + info.StepID + " and actionFlag in ('" + (short)ActionFlagType.GoForward + "')";
                }
                else
                {
                    filter = "flowid=" + info.FlowID + " and stepid=" + info.StepID + " and actionFlag in ('" + (short)ActionFlagType.Reject + "','" + (short)ActionFlagType.GoBack + "')";
                }
                System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EStepAction), filter);
                if (list != null && list.Count > 0)
                {
                    BelleRia.Business.Workflow.Action[] ary = new BelleRia.Business.Workflow.Action[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        ary[i] = new BelleRia.Business.Workflow.Action(list[i] as BelleRia.Entities.Workflow.EStepAction);
                    }
                    return ary;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 向前推进的步骤步骤
        /// </summary>
        public FlowStep[] AftSteps
        {
            get
            {
                // A step whose flag is Unknown gets null, while a known step with no matching
                // actions gets an empty array.
                if (Flag != StepFlagType.Unknown)
                {
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    BelleRia.Business.Workflow.Action[] ary = OutActions;
                    for (int i = 0; ary != null && i < ary.Length; i++)
                    {
                        FlowStep step = ary[i].AftStep;
                        // Contains uses FlowStep.Equals, so stored wrappers with the same ID are
                        // kept once; three actions reaching the same stored step add it a single
                        // time.
                        if (step!=null && !list.Contains(step))
                        {
                            list.Add(step);
                        }
                    }
                    // ToArray with typeof(FlowStep) builds a typed FlowStep[] that the cast
                    // accepts.
                    return (FlowStep[])list.ToArray(typeof(FlowStep));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 之前的步骤步骤
        /// </summary>
        public FlowStep[] PreSteps
        {
            get
            {
                if (Flag != StepFlagType.Unknown)
                {
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    BelleRia.Business.Workflow.Action[] ary = InActions;
                    for (int i = 0; ary != null && i < ary.Length; i++)
                    {
                        // Each incoming action contributes the step it starts from.
                        FlowStep step = ary[i].CurrStep;
                        if (step != null && !list.Contains(step))
                        {
                            list.Add(step);
                        }
                    }
                    return (FlowStep[])list.ToArray(typeof(FlowStep));
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 向后退刀的步骤
        /// </summary>
        public FlowStep[] BackSteps
        {
            get
            {
                if (Flag != StepFlagType.Unknown)
                {
                    System.Collections.ArrayList list = new System.Collections.ArrayList();
                    BelleRia.Business.Workflow.Action[] ary = InActions;
                    for (int i = 0; ary != null && i < ary.Length; i++)
                    {
                        FlowStep step = ary[i].CurrStep;
                        // Only GoForward actions count; since InActions returns GoForward actions
                        // only for a begin step, any other step yields an empty array here.
                        if (step != null && ary[i].Flag == ActionFlagType.GoForward&& !list.Contains(step))
                        {
                            list.Add(step);
                        }
                    }
                    return (FlowStep[])list.ToArray(typeof(FlowStep));
                }
                else
                {
                    return null;
                }
            }
        }

        private long getMaxId()
        {
            // The subquery takes the highest stepId within this flow, with isnull giving 0 when
            // the flow has no steps; no row then matches and 0 is returned.
            String filter = "flowId=" + info.FlowID + " and stepId in (select isnull(max(stepId),0) as stepId from wf_flowStep where flowid=" + info.FlowID+")";
            BelleRia.Entities.Workflow.EFlowStep maxflow = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EFlowStep), filter) as BelleRia.Entities.Workflow.EFlowStep;
            if (maxflow != null)
            {
                return maxflow.StepID;
            }
            else return 0;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void save()
        {
            if (IsPersistent)
            {
                Runtime.GetFactory().Update(info);
            }
            else
            {
                // With steps 1 to 4 already in the flow the new step gets StepID 5; a flow with no
                // steps starts at 1.
                info.StepID = getMaxId()+1;
                Runtime.GetFactory().Insert(info);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is FlowStep)
            {
                FlowStep f = obj as FlowStep;
                if (f.IsPersistent && this.IsPersistent)
                {
                    // Same identity rule as Flow: stored wrappers match on ID, unsaved ones only
                    // by reference, which is what the Contains checks above rely on.
                    return base.Equals(obj) || this.Info.ID == f.Info.ID;
                }
                else
                {
                    return base.Equals(obj);
                }
            }
            else return false;
        }

        public override int GetHashCode()
        {
            // The hash stays the per-instance reference hash.
            return base.GetHashCode();
        }
    }
}
