/*
 * Wraps one EFlow record and loads or saves it through Runtime.GetFactory(), querying the flow's
 * begin, end and middle FlowStep records by FlowID and step flag. Every constructor leaves info
 * non-null, falling back to a fresh EFlow when nothing is found or passed, so the properties below
 * never dereference null. The step properties query again on every read and return new wrapper
 * objects each time. save updates a stored record, or gives an unsaved one the next FlowID after
 * the current maximum and inserts it.
 */
using System;
using System.Linq;
using BelleRia;

namespace BelleRia.Business.Workflow
{
    /// <summary>
    /// 工作流任务 ，一个工作流至多有一个开始节点，一个或者多个结束节点。
    /// </summary>
    public class Flow
    {
        /// <summary>
        /// 工作流任务信息
        /// </summary>
        private BelleRia.Entities.Workflow.EFlow info;

        /// <summary>
        /// 构造
        /// </summary>
        public Flow()
        {
            info = new BelleRia.Entities.Workflow.EFlow();
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="flowId">工作流ID</param>
        public Flow(long flowId)
        {
            // The ID is concatenated into the filter text that GetObject receives.
            String filter = "flowId = " + flowId;

            info = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EFlow), filter) as BelleRia.Entities.Workflow.EFlow;
            // A lookup that finds no row leaves an empty entity, so callers check IsPersistent
            // rather than null.
            if(info==null)
            {
                info = new BelleRia.Entities.Workflow.EFlow();
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="flowInfo">工作流任务</param>
        public Flow(BelleRia.Entities.Workflow.EFlow flowInfo)
        {
            info = flowInfo == null ? new BelleRia.Entities.Workflow.EFlow() : flowInfo;
        }

        /// <summary>
        /// 任务信息
        /// </summary>
        public BelleRia.Entities.Workflow.EFlow Info
        {
            get { return info; }
        }

        /// <summary>
        /// 是否已保存
        /// </summary>
        public bool IsPersistent
        {
            // The entity's ID, not FlowID, marks the record as stored; an ID of zero or below
            // sends save down the insert path.
            get { return info.ID > 0; }
        }

        /// <summary>
        /// 开始步骤，未初始化则返回null
        /// </summary>
        public FlowStep BeginStep
        {
            get
            {
                // Unsaved flows return null without touching the store.
                if (IsPersistent)
                {
                    String filter = "flowid=" + info.FlowID + " and stepFlag=" + (short)StepFlagType.Begin;

                    BelleRia.Entities.Workflow.EFlowStep stepInfo = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EFlowStep), filter) as BelleRia.Entities.Workflow.EFlowStep;
                    // If no begin step row exists, stepInfo is null and the FlowStep constructor
                    // substitutes an empty entity, so a stored flow still returns a non-null step.
                    return new FlowStep(stepInfo);
                }
                else return null;
            }
        }

        /// <summary>
        /// 结束步骤
        /// </summary>
        public FlowStep[] EndStep
        {
            get
            {
                if (IsPersistent)
                {
                    String filter = "flowid=" + info.FlowID + " and stepFlag=" + (short)StepFlagType.End;

                    System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EFlowStep), filter);
                    // No matching rows yields null, not an empty array; MiddleStep follows the
                    // same rule.
                    if (list != null && list.Count > 0)
                    {
                        FlowStep[] ary = new FlowStep[list.Count];
                        for (int i = 0; i < list.Count; i++)
                        {
                            ary[i] = new FlowStep(list[i] as BelleRia.Entities.Workflow.EFlowStep);
                        }
                        return ary;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 中间步骤
        /// </summary>
        public FlowStep[] MiddleStep
        {
            get
            {
                if (IsPersistent)
                {
                    String filter = "flowid=" + info.FlowID + " and stepFlag=" + (short)StepFlagType.Middle;

                    System.Collections.ArrayList list = Runtime.GetFactory().GetObjectSet(typeof(BelleRia.Entities.Workflow.EFlowStep), filter);
                    if (list != null && list.Count > 0)
                    {
                        FlowStep[] ary = new FlowStep[list.Count];
                        for (int i = 0; i < list.Count; i++)
                        {
                            ary[i] = new FlowStep(list[i] as BelleRia.Entities.Workflow.EFlowStep);
                        }
                        return ary;
                    }
                }
                return null;
            }
        }

        private long getMaxId()
        {
            // isnull makes the subquery yield 0 on an empty wf_flow table; no row then matches,
            // GetObject gives nothing and the method returns 0.
            String filter = "flowid in (select isnull(max(flowId),0) as flowId from wf_flow)";
            BelleRia.Entities.Workflow.EFlow maxflow = Runtime.GetFactory().GetObject(typeof(BelleRia.Entities.Workflow.EFlow), filter) as BelleRia.Entities.Workflow.EFlow;
            if (maxflow != null)
            {
                return maxflow.FlowID;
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
                // With a current maximum of 7 the new flow gets FlowID 8; an empty table gives 1.
                info.FlowID = getMaxId()+1;
                Runtime.GetFactory().Insert(info);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is Flow)
            {
                Flow f = obj as Flow;
                // Two stored wrappers of the same record count as equal even when they are
                // different objects; if either is unsaved, only the same instance is equal.
                if (f.IsPersistent && this.IsPersistent)
                {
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
