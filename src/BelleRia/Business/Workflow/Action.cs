/*
 * Wraps one workflow step action (EStepAction) and derives from its flag what happens next: the
 * status for the step and the step to move to. An instance loads its row through
 * Runtime.GetFactory() or starts from a new record; save inserts a new row with the next action id
 * for its flow and step, or updates a stored one. ActionContainer is a process-wide singleton that
 * keeps callbacks by key and rewrites itself to FilePath after every change.
 */
using System;
using BelleRia.Entities;
using BelleRia.Entities.Workflow;


namespace BelleRia.Business.Workflow
{
	/// <summary>
	/// Action 的摘要说明。
	/// </summary>
	public class Action
	{
		private EStepAction info;

		public Action()
		{
			info = new EStepAction();
		}

		/// <summary>
		/// Looks the action up by all four ids; when none matches it falls back to a new record
		/// with only FlowID and StepID filled in, so IsPersistent is false.
		/// </summary>
		public Action(long flowId,long stepId,long actionId,long jumpStep)
		{
			String qc = "flowId = " + flowId + " and stepId=" + stepId + " and ActionId= " + actionId + " and jumpStep=" + jumpStep;
			info = Runtime.GetFactory().GetObject(typeof(EStepAction),qc) as EStepAction;
			if(info == null)
			{
				info = new EStepAction();
				info.FlowID = flowId;
				info.StepID = stepId;
			}
		}

		public Action(EStepAction actionInfo)
		{
			info = actionInfo == null?new EStepAction():actionInfo;
		}

		public EStepAction Info
		{
			get
			{
				return info;
			}
		}

		public bool IsPersistent
		{
			get
			{
				return info.ID>0;
			}
		}

		/// <summary>
		/// Converts ActionFlag through its string form with short.Parse, so a value that is not a
		/// whole number in short range throws.
		/// </summary>
		public ActionFlagType Flag
		{
			get
			{
				int flag = info==null?0:short.Parse(info.ActionFlag.ToString());
				return (ActionFlagType)flag;
			}
		}

		public bool IsChangeStatus
		{
			get
			{
				return (Flag == ActionFlagType.ChangeStatus);
			}
		}
		/// <summary>
		/// 是否是重复操作 代表返回第一步
		/// </summary>
		public bool IsRepeat
		{
			get
			{
				return (Flag == ActionFlagType.Repeat);
			}
		}

		public bool IsFinishFlow
		{
			get
			{
				return (Flag == ActionFlagType.FinishFlow);
			}
		}
		/// <summary>
		/// 是否向下提交
		/// </summary>
		public bool IsGoForward
		{
			get
			{
				return (Flag == ActionFlagType.GoForward || Flag == ActionFlagType.GoForwardNoBack);
			}
		}

		public bool IsSerial
		{
			get
			{
				return info.Relationship.Equals('0');
			}
		}

		/// <summary>
		/// ChangeStatus reuses JumpStep as the status value, forward and finish-flow actions both
		/// give Finish, repeat gives Repeat, and any other flag gives Unknown.
		/// </summary>
		public OperatorStatusType AftStepStatus
		{
			get
			{
				if(IsChangeStatus)
				{
					return (OperatorStatusType)info.JumpStep;
				}
				else if(IsGoForward)
				{
					return OperatorStatusType.Finish;
				}
				else if(IsRepeat)
				{
					return OperatorStatusType.Repeat;
				}
				else if(IsFinishFlow)
				{
					return OperatorStatusType.Finish;
				}
				else
				{
					return OperatorStatusType.Unknown;
				}
			}
		}

		/// <summary>
		/// Forward actions go to JumpStep in the same flow; repeat goes to the flow's BeginStep
		/// only if the flow is stored; every other case gives null.
		/// </summary>
		public FlowStep AftStep
		{
			get
			{
				FlowStep step = null;
				if(IsGoForward)
				{
					step = new FlowStep(info.FlowID,info.JumpStep);
				}
				else if(IsRepeat)
				{
					Flow flow = new Flow(info.FlowID);
					if(flow.IsPersistent)
					{
						step = flow.BeginStep;
					}
				}
				return step;
			}
		}

		public FlowStep CurrStep
		{
			get
			{
				return new FlowStep(info.FlowID,info.StepID);
			}
		}

		/// <summary>
		/// Returns the highest ActionID for this flow and step, or 0 when there is none, so save
		/// numbers a new action max+1: with actions 1 and 2 stored the new one gets 3, and on an
		/// empty step it gets 1.
		/// </summary>
		private long getMaxId()
		{
			String qc = "flowId=" + info.FlowID + " and stepId=" + info.StepID + " and actionId in (select isnull(max(actionId),0) as actionId from wf_stepAction where flowid=" + info.FlowID + " and stepid=" + info.StepID + ")";
			EStepAction stepAction = Runtime.GetFactory().GetObject(typeof (EStepAction), qc) as EStepAction;
			if (stepAction!=null)
			{
				return stepAction.ActionID;
			}
			return 0;
		}
		public void save()
		{
			if(IsPersistent)
			{
				Runtime.GetFactory().Update(this.info);
			}
			else
			{
				info.ActionID = getMaxId() + 1;
				Runtime.GetFactory().Insert(this.info);
			}
		}

		/// <summary>
		/// Two stored actions are equal when their IDs match; otherwise only the same instance
		/// counts, and non-Action objects never do.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is Action)
			{
				Action action = (Action) obj;
				if(action.IsPersistent && this.IsPersistent)
				{
					return base.Equals (obj) || (this.Info.ID == action.Info.ID);
				}
				return base.Equals(obj);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode ();
		}
	}

	#region ActionContainer
	public delegate void CallBackAction(object obj);

	/// <summary>
	/// 往步骤中增加回调方式，通过该静态类实现
	/// </summary>
	[Serializable]
	public class ActionContainer
	{
		private static ActionContainer instance = null;
		private System.Collections.Hashtable StoredActions;
		public static string FilePath=null;
        
		private ActionContainer()
		{
			StoredActions = new System.Collections.Hashtable();
		}

		#region Instance
		public static ActionContainer getInstance()
		{	
			if(instance==null)
			{
				instance = new ActionContainer();
			}
			return instance;
		}

		public static void setInstance(ActionContainer obj)
		{
			instance = obj;
		}
		#endregion

		/// <summary>
		/// Adds or overwrites the entry under Key, then writes the shared instance to FilePath,
		/// which is not necessarily this object if setInstance replaced it; FilePath must be set
		/// first.
		/// </summary>
		public void SetAction(string Key,object Action)
		{
			StoredActions[Key] = Action;
			PersistentInstance(getInstance());
		}

		/// <summary>
		/// A missing key gives null; a stored value that is not a CallBackAction throws
		/// InvalidCastException here.
		/// </summary>
		public CallBackAction GetAction(String Key)
		{
			return (CallBackAction)StoredActions[Key];
		}
        
		public void RemoveAction(string Key)
		{
			if (StoredActions.ContainsKey(Key))
			{
				StoredActions.Remove(Key);
				PersistentInstance(getInstance());
			}
		}
		
		public void PersistentInstance(Object obj)
		{
			System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			System.IO.Stream stream = new System.IO.FileStream(FilePath,System.IO.FileMode.Create,System.IO.FileAccess.Write,System.IO.FileShare.None);
			formatter.Serialize(stream,obj);
			stream.Close();
		}
	}
	#endregion
}
