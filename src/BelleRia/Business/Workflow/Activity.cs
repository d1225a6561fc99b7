/*
 * Wraps one ESubProgress row, an activity of a progress at one flow step, and carries it through
 * loading, status checks, advancing by step actions, undo, read marking, reminders and
 * persistence. The public doAction(long, ...) overloads first delete other rows of the same
 * progress whose status is 1, 2 or 3 unless isCollateral keeps them. They then load every
 * WF_StepAction row for the action id, classify each with jugeSameStepStatus, and pass it to
 * doAction(Action, ...). That method writes the new status through setValue and may save a
 * follow-on activity. Writes go through save(), which updates by stored procedure when the row has
 * an ID and otherwise inserts with the next SubProgressID. setMessage runs after an action, and
 * its Action overload reads and then clears the session's NextUsers entry.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml.Linq;

using BelleRia.Base;
using BelleRia.Entities;
using BelleRia.Entities.Workflow;
using BelleRia.Ado;
using System.Web;

namespace BelleRia.Business.Workflow
{
	/// <summary>
	/// 运行步骤的一个活动实例
	/// </summary>
	[Serializable]
	public class Activity
	{
		/// <summary>
		/// 保存活动步骤的实体的实例
		/// </summary>
		private ESubProgress info;

		/// <summary>
		/// 默认构造函数，用于创建一个新的活动步骤
		/// </summary>
		public Activity()
		{
			// A fresh entity keeps its default ID, so IsPersistent stays false until that ID
			// becomes positive.
			this.info = new ESubProgress();
		}

		/// <summary>
		/// 通过流程ID和活动步骤ID构造一个活动ID
		/// </summary>
		/// <param name="progressId">关联的步骤的ID</param>
		/// <param name="subProgressId"> 活动步骤的ID</param>
		public Activity(long progressId, long subProgressId)
		{
			// The where-clause is built as raw text from both ids; string.Format gets no
			// placeholders and returns the concatenated text as is.
			string condition = string.Format("progressId = " + progressId.ToString() + " and subProgressId=" + subProgressId);
			//加载业务类型实例
			this.info = ES.Framework.Data.Runtime.GetFactory().GetObject(typeof(ESubProgress), condition) as ESubProgress;
			// When no row matches, a blank entity is built and only ProgressID and FlowID are
			// copied from the parent Progress. StepID and SubProgressID keep their defaults, and
			// IsPersistent is false.
			if (this.info == null)
			{
				this.info = new ESubProgress();
				Progress progress = new Progress(progressId);
				this.info.ProgressID = progress.Info.ProgressID;
				this.info.FlowID = progress.Info.FlowID;
			}
		}

		/// <summary>
		/// 构造一个活动步骤的实例
		/// </summary>
		/// <param name="activityInfo">活动步骤的实例</param>
		public Activity(ESubProgress activityInfo)
		{
			// A null argument yields an empty entity rather than a null field, so Info is never
			// null after this constructor.
			if (activityInfo != null)
			{
				this.info = activityInfo;
			}
			else
			{
				this.info = new ESubProgress();
			}
		}

		/// <summary>
		/// 获取实体的参数
		/// </summary>
		public ESubProgress Info
		{
			get
			{
				return this.info;
			}
		}


		/// <summary>
		/// 当前实例是否已经在数据库中
		/// </summary>
		public bool IsPersistent
		{
			// Persistence is judged only by the surrogate ID being positive, not by SubProgressID.
			get { return info.ID > 0; }
		}

		/// <summary>
		/// 当前步骤状态
		/// </summary>
		public OperatorStatusType Status
		{
			// The stored int is cast straight to the enum; a null info falls back to
			// OperatorStatusType.None.
			get { return (OperatorStatusType)(info != null ? info.OperatorStatus : (int)OperatorStatusType.None); }
		}

		/// <summary>
		/// 判断是否发生开始动作
		/// </summary>
		public bool IsBegin
		{
			get { return (Status == OperatorStatusType.Wait); }
		}

		/// <summary>
		/// 判断是否完结动作
		/// </summary>
		public bool IsEnd
		{
			// Stop, Finish and Repeat all count as terminal, while Wait alone counts as begun.
			get { return (Status == OperatorStatusType.Stop) || (Status == OperatorStatusType.Finish) || (Status == OperatorStatusType.Repeat); }
		}

		/// <summary>
		/// 当前步骤
		/// </summary>
		public FlowStep CurrStep
		{
			// Each read builds a new FlowStep from the stored flow and step ids, so callers get a
			// separate instance every time.
			get { return new FlowStep(info.FlowID, info.StepID); }
		}

		/// <summary>
		/// 当前流程
		/// </summary>
		public Progress CurrProgress
		{
			// Likewise builds a new Progress from ProgressID on each access.
			get { return new Progress(info.ProgressID); }
		}

		/// <summary>
		/// 串行前一个步骤的活动
		/// </summary>
		public Activity[] PreActivity
		{
			get
			{
				ArrayList buff = new ArrayList();
				// For each predecessor step, the query keeps rows of this progress with a smaller
				// SubProgressID, newest first. Only the first row is used, so each predecessor
				// step adds at most one activity.
				FlowStep[] preSteps = CurrStep.PreSteps;//流程串行下的所有节点
				if (preSteps != null && preSteps.Length > 0)
				{
					//循环获取每个节点上的最新一个实例
					for (int i = 0; i < preSteps.Length; i++)
					{
						FlowStep preStep = preSteps[i];
						string strSql = string.Format("SELECT * FROM  dbo.WF_SubProgress WITH(nolock) WHERE progressId={0} and subProgressId<{1} and flowId={2} and stepId={3} ORDER BY progressId,subProgressId DESC", info.ProgressID, info.SubProgressID, preStep.Info.FlowID, preStep.Info.StepID);
						DataTable dt = new DataTable();
						DataSource.Query(strSql, null, dt);
						List<ESubProgress> lsInfo = PublicFunction.GetEntityFromDataTable<ESubProgress>(dt);
						if (lsInfo.Count > 0)
						{
							buff.Add(new Activity(lsInfo[0]));
						}
					}
					if (buff != null && buff.Count > 0)
					{
						return (Activity[])buff.ToArray(typeof(Activity));
					}
				}
				// Returns null, not an empty array, when there are no predecessor steps or none
				// has an earlier row; callers test for null.
				return null;
			}
		}

		/// <summary>
		/// 串行后一个步骤的活动
		/// </summary>
		public Activity[] AftActivity
		{
			get
			{
				ArrayList buff = new ArrayList();
				// Mirrors PreActivity but looks at rows with a larger SubProgressID.
				FlowStep[] aftSteps = CurrStep.AftSteps;
				if (aftSteps != null && aftSteps.Length > 0)
				{
					for (int i = 0; i < aftSteps.Length; i++)
					{
						FlowStep aftStep = aftSteps[i];
						string strSql = string.Format("SELECT * FROM  dbo.WF_SubProgress WITH(nolock) WHERE progressId={0} and subProgressId>{1} and flowId={2} AND stepId={3} ORDER BY progressId,subProgressId DESC", info.ProgressID, info.SubProgressID, aftStep.Info.FlowID, aftStep.Info.StepID);
						DataTable dt = new DataTable();
						DataSource.Query(strSql, null, dt);
						List<ESubProgress> lsInfo = PublicFunction.GetEntityFromDataTable<ESubProgress>(dt);
						// A successor step with no later row still adds an entry: an unsaved
						// placeholder in Wait state stamped with the current time. So every
						// successor step yields exactly one activity.
						ESubProgress eInfo = new ESubProgress();
						if (lsInfo.Count > 0)
						{
							eInfo = lsInfo[0];
							buff.Add(new Activity(eInfo));
						}
						else
						{
							eInfo = new ESubProgress();
							eInfo.ProgressID = info.ProgressID;
							eInfo.FlowID = aftStep.Info.FlowID;
							eInfo.StepID = aftStep.Info.StepID;
							eInfo.StartDate = System.DateTime.Now;
							eInfo.OperatorStatus = (int)OperatorStatusType.Wait;
							buff.Add(new Activity(eInfo));
						}
					}
					if (buff != null && buff.Count > 0)
					{
						return (Activity[])buff.ToArray(typeof(Activity));
					}
				}
				// Reached only when the current step has no successor steps, because each
				// successor always adds an entry.
				return null;
			}
		}

		/// <summary>
		/// 启动状态改变 2009-1-18
		/// </summary>
		public bool CanBegin
		{
			get
			{
				// An activity already in Wait can begin whatever its predecessors' state.
				if (this.IsBegin)
				{
					return true;
				}
				else
				{
					bool buff = true;
					// Every predecessor must pass, and the first failing one returns false at
					// once. With no predecessors the result stays true.
					Activity[] preacts = this.PreActivity;
					for (int i = 0; preacts != null && i < preacts.Length; i++)
					{
						Activity preact = preacts[i];
						//如果是完成状态，看看后面的动作一定要进行的动作
						if (preact.CurrStep.IsEnd)
						{
							// When a predecessor's step is an end step, the result depends only on
							// whether that step has any action flagged StepActionType.begins.
							string strSql = string.Format("SELECT * FROM  WF_StepAction WITH(nolock) where flowId={0} and stepId={1} and actionFlag ={2}", preact.Info.FlowID, preact.Info.StepID, ((short)StepActionType.begins));
							DataTable dt = new DataTable();
							DataSource.Query(strSql, null, dt);
							List<EStepAction> lsInfo = PublicFunction.GetEntityFromDataTable<EStepAction>(dt);
							buff = lsInfo.Count > 0;
						}
						else if (preact.Status != OperatorStatusType.Finish)
						{
							// An unfinished predecessor passes only when the first action from its
							// step that jumps here with an end or stop flag exists and has
							// Relationship '0'. A finished predecessor on a non-end step passes
							// unchecked.
							string strWhere = "flowId=" + preact.Info.FlowID + " and stepId=" + preact.Info.StepID + " and jumpStep=" + info.StepID + " and actionFlag in(" + ((short)StepActionType.end).ToString() + "," + ((short)StepActionType.stop).ToString() + ")";
							string strSql = "SELECT * FROM  WF_StepAction WITH(nolock) where " + strWhere;
							DataTable dt = new DataTable();
							DataSource.Query(strSql, null, dt);
							List<EStepAction> lsInfo = PublicFunction.GetEntityFromDataTable<EStepAction>(dt);
							buff = (lsInfo.Count == 0) ? false : (lsInfo[0].Relationship == '0');
						}
						//如果发现有一个条件不成,就中断循环
						if (!buff) return buff;
					}
					return buff;
				}
			}
		}

		/// <summary>
		/// 执行一个动作的活动
		/// </summary>
		/// <param name="action">执行的动作</param>
		/// <param name="information">说明信息</param>
		/// <returns></returns>
		public bool doAction(Action action, EInformation information, int catalog)
		{
			// Acts only when this activity and the action are both stored and belong to the same
			// flow and step; otherwise it returns false with no change.
			if (IsPersistent && action != null && action.IsPersistent)
			{
				if (info.FlowID == action.Info.FlowID && info.StepID == action.Info.StepID)
				{
					bool buff = true;
					// setValue applies the action's AftStepStatus and saves it; its result gates
					// any follow-on row created below.
					buff = setValue(action.AftStepStatus, information);
					// catalog comes from jugeSameStepStatus. Only 1 lets this call create a next
					// activity; any other value just records the status.
					if (catalog == 1)
					{
						// Going forward after a Finish creates a Wait activity at the action's
						// JumpStep. It is saved only when CanBegin allows; otherwise nothing is
						// created and buff stays true.
						if (buff && action.IsGoForward && this.Status == OperatorStatusType.Finish)
						{
							ESubProgress eInfo = new ESubProgress();
							eInfo.ProgressID = info.ProgressID;
							eInfo.FlowID = info.FlowID;
							eInfo.StepID = action.Info.JumpStep;
							eInfo.OperatorStatus = (int)OperatorStatusType.Wait;
							Activity act = new Activity(eInfo);
							if (act.CanBegin)
							{
								try
								{
									act.save();
								}
								catch
								{
									buff = false;
								}
							}
						}
						else if (buff && action.IsRepeat && this.Status == OperatorStatusType.Repeat)
						{
							ESubProgress eInfo = new ESubProgress();
							eInfo.ProgressID = info.ProgressID;
							eInfo.FlowID = info.FlowID;
							eInfo.StepID = CurrProgress.BeginActivity.CurrStep.Info.StepID;
							eInfo.OperatorStatus = (int)OperatorStatusType.Wait;
							Activity act = new Activity(eInfo);
							try
							{
								act.save();
							}
							catch
							{
								buff = false;
							}
						}
					}
					return buff;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true when any WF_StepAction jumping to the item's step, excluding ActionType 3,
		/// has Relationship '1'; no such rows gives false. doAction keeps such items instead of
		/// deleting them.
		/// </summary>
		private bool isCollateral(ESubProgress item)
		{
			bool starter = false;
			string sql = string.Format("SELECT * FROM dbo.WF_StepAction WITH(nolock) WHERE FlowId={0} AND JumpStep={1} AND ActionType<>3", item.FlowID, item.StepID);
			DataTable dt = new DataTable();
			DataSource.Query(sql, null, dt);
			List<EStepAction> list = PublicFunction.GetEntityFromDataTable<EStepAction>(dt);
			if (list != null)
			{
				foreach (EStepAction l in list.AsEnumerable())
				{
					if (l.Relationship.Equals('1'))
					{
						starter = true;
						break;
					}
					else
					{
						starter = false;
					}
				}
			}
			return starter;
		}

		/// <summary>
		/// 判断活动是否相同
		/// </summary>
		private int jugeSameStepStatus(Action action)
		{
			// Returns 1 when the action has several successor steps, or one successor with a
			// single predecessor, or when every other predecessor of that one successor last stood
			// at status 4. A last status of 5 gives 2, 6 gives 3 and anything else 0, stopping at
			// the first result other than 1. No successors gives 0. Example: predecessors A (the
			// action's step) and B, with B last at 5, returns 2.
			int buff = 0;
			FlowStep[] aftSteps = action.CurrStep.AftSteps;
			if (aftSteps != null && aftSteps.Length > 0)
			{
				if (aftSteps.Length == 1)
				{
					FlowStep[] preSteps = aftSteps[0].PreSteps;
					if (preSteps != null && preSteps.Length > 0)
					{
						if (preSteps.Length == 1)
						{
							buff = 1;
						}
						else
						{
							for (int i = 0; i < preSteps.Length; i++)
							{
								if (!action.CurrStep.Info.StepID.Equals(preSteps[i].Info.StepID))
								{
									//判断这个节点的状态
									DataTable dt = new DataTable();
									// Without ORDER BY the row order is not guaranteed, and the
									// loop below takes the last row. A predecessor with no row at
									// all counts as 4, finished.
									DataSource.Query(" select * from wf_subProgress where progressid=" + this.info.ProgressID + " and stepid = " + preSteps[i].Info.StepID, null, dt);
									int operatorStatus = 0;
									if (dt != null && dt.Rows.Count > 0)
									{
										for (int j = 0; j < dt.Rows.Count; j++)
										{
											if (j == (dt.Rows.Count - 1))
											{
												operatorStatus = PublicFuction.CStrToInt(dt.Rows[j]["OperatorStatus"].ToString());
												break;
											}
										}
									}
									else
									{
										operatorStatus = 4;
									}
									switch (operatorStatus)
									{
										case 4://完成
											buff = 1;
											break;
										case 5://中断
											buff = 2;
											break;
										case 6://重新开始
											buff = 3;
											break;
										default:
											buff = 0;
											break;
									}
									if (buff != 1) break;
								}
							}
						}
					}
				}
				else
				{
					buff = 1;
				}
			}
			return buff;
		}


		/// <summary>
		/// 执行一个动作的活动
		/// </summary>
		/// <param name="actionId">执行的动作的ID</param>
		/// <param name="information">说明信息</param>
		/// <returns></returns>
		public bool doAction(long actionId, EInformation information)
		{
			// Only a stored activity can act; otherwise the result is false.
			if (IsPersistent)
			{
				int trancatalog = 0;
				// Other rows of this progress with status 1, 2 or 3 are deleted unless
				// isCollateral keeps them. When this activity's SubProgressID is 1, all of them
				// are deleted.
				string condition = string.Format("select * from  wf_subprogress with(nolock) where progressid={0} and  subprogressid <>{1} and operatorstatus in (1,2,3)", info.ProgressID, info.SubProgressID);
				DataTable table = new DataTable();
				DataSource.Query(condition, null, table);
				List<ESubProgress> dataList = PublicFunction.GetEntityFromDataTable<ESubProgress>(table);
				if (dataList != null)
				{
					foreach (ESubProgress item in dataList)
					{
						if (!isCollateral(item) || info.SubProgressID == 1)
						{
							//删除original
							ES.Framework.Data.Runtime.GetFactory().Remove(item);
							trancatalog = 1;
						}
					}
				}
				bool buff = true;
				//得到源数组
				condition = string.Format("select * from WF_StepAction with(nolock) where flowId={0} and StepID={1} and ActionId={2} order by jumpStep", info.FlowID, info.StepID, actionId);
				table = new DataTable();
				DataSource.Query(condition, null, table);
				List<EStepAction> actList = PublicFunction.GetEntityFromDataTable<EStepAction>(table);
				if (actList.Count > 0)
				{
					foreach (EStepAction item in actList)
					{
						Action act = new Action(item);
						// Each target gets its own catalog, which decides in doAction(Action, ...)
						// whether a follow-on activity is created.
						trancatalog = jugeSameStepStatus(act);
						buff = doAction(act, information, trancatalog);
						if (!buff) { break; }
					}
					return buff;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// 执行一个动作的活动
		/// </summary>
		/// <param name="actionId">执行的动作的ID</param>
		/// <param name="information">说明信息</param>
		/// <returns></returns>
		public bool doAction(long actionId, EInformation information, out Action action)
		{
			// action is always assigned: an empty Action when nothing runs, otherwise the last
			// Action tried, which is the failing one if the loop stopped early. The rest matches
			// doAction(long, EInformation).
			action = new Action();
			if (IsPersistent)
			{
				int trancatalog = 0;
				string condition = string.Format("select * from  wf_subprogress with(nolock) where progressid={0} and  subprogressid <>{1} and operatorstatus in (1,2,3)", info.ProgressID, info.SubProgressID);
				DataTable table = new DataTable();
				DataSource.Query(condition, null, table);
				List<ESubProgress> dataList = PublicFunction.GetEntityFromDataTable<ESubProgress>(table);
				if (dataList != null)
				{
					foreach (ESubProgress item in dataList)
					{
						if (!isCollateral(item) || info.SubProgressID == 1)
						{
							//删除original
							ES.Framework.Data.Runtime.GetFactory().Remove(item);
							trancatalog = 1;
						}
					}
				}
				bool buff = true;
				//得到源数组
				condition = string.Format("select * from WF_StepAction with(nolock) where flowId={0} and StepID={1} and ActionId={2} order by jumpStep", info.FlowID, info.StepID, actionId);
				table = new DataTable();
				DataSource.Query(condition, null, table);
				List<EStepAction> actList = PublicFunction.GetEntityFromDataTable<EStepAction>(table);
				if (actList.Count > 0)
				{
					foreach (EStepAction item in actList)
					{
						action = new Action(item);
						trancatalog = jugeSameStepStatus(action);
						buff = doAction(action, information, trancatalog);
						if (!buff) { break; }
					}
					return buff;
				}
				return false;
			}
			return false;
		}


		/// <summary>
		/// 撤消当前动作
		/// </summary>
		/// <returns></returns>
		public bool undoAction()
		{
			// Marks this activity Stop in memory only, resets every predecessor from PreActivity
			// to Wait and saves each one, then deletes this row. A failed predecessor save returns
			// false before the delete, leaving earlier predecessors already reset.
			if (info != null)
			{
				info.OperatorStatus = (int)OperatorStatusType.Stop;
				Activity[] pres = this.PreActivity;
				for (int i = 0; pres != null && i < pres.Length; i++)
				{
					pres[i].Info.OperatorStatus = (int)OperatorStatusType.Wait;
					try
					{
						pres[i].save();
					}
					catch
					{
						return false;
					}
				}
				//删除自身
				try
				{
					if (IsPersistent)
					{
						ES.Framework.Data.Runtime.GetFactory().Remove(info);
						return true;
					}
					// An unsaved activity cannot be removed, so undo reports false even though
					// predecessors were reset.
					return false;
				}
				catch
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// 根据信息改变活动状态
		/// </summary>
		/// <param name="information"></param>
		/// <returns></returns>
		private bool setValue(OperatorStatusType status, EInformation information)
		{
			//1、改变状态
			info.OperatorStatus = (short)status;
			// The status is set even when information is null. Each field is overwritten only when
			// the incoming value is set: non-empty Advice or positive ids. DealDate is stamped
			// only when a user id is given. WakeCount grows by one per call with a positive
			// WakeUserID, so 2 becomes 3.
			if (information != null)
			{
				//2、将说明信息附加上去
				info.Advice = information.Advice != "" ? information.Advice : info.Advice;
				info.UserID = information.UserId > 0 ? information.UserId : info.UserID;
				info.DealDate = information.UserId > 0 ? System.DateTime.Now : info.DealDate;
				info.MessageID = information.MessageID > 0 ? information.MessageID : info.MessageID;
				info.WakeUserID = information.WakeUserID > 0 ? information.WakeUserID.ToString() : info.WakeUserID;
				info.WakeCount = information.WakeUserID > 0 ? info.WakeCount + 1 : info.WakeCount;
			}
			// Save exceptions are turned into false, so callers learn only that the write did not
			// happen.
			try
			{
				save();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 标记当前实例的已经阅读过
		/// </summary>
		public bool read()
		{
			// Bit 1 of Flag is the read mark. The row is saved and true returned when the activity
			// is stored or the bit is not yet set, so an unsaved activity gets inserted here.
			if (IsPersistent || (Info.Flag & 1) == 0)
			{
				Info.Flag |= 1;
				save();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 自动运行插件
		/// </summary>
		public static void ReaUserMessage(long ProgressID)
		{
            // Marks every WF-type System_TimeMessage whose WorkID is the ID of a WF_SubProgress
            // row of this progress as woken, read and finished. ReadDateTime and FinishTime get
            // the server time only where ReadDateTime was still null, so earlier times are kept.
            string sql = "Update System_TimeMessage \nSet \nIsWake=1, \nIsRead=1,ReadDateTime=Case When ReadDateTime Is Null Then GETDATE() Else ReadDateTime End,\nIsFinish=1,FinishTime=Case When ReadDateTime Is Null Then GETDATE() Else FinishTime End \nWhere \nTypeID='WF' \nAnd WorkID IN( \nSelect ID From WF_SubProgress A WITH(NOLOCK)\nWhere ProgressID=@ProgressID \n)";
			ParameterList _list = new ParameterList();
			_list.addParameter("@ProgressID", SqlDbType.BigInt, 0, ProgressID);
			DataSource.Execute(sql, _list);
		}

		/// <summary>
		/// 在执行了一个动作后设置一个消息显示
		/// </summary>
		public void setMessage(Action action)
		{
			// Reminders run only for forward actions, but the session entry is cleared at the end
			// either way.
			if (action.IsGoForward)
			{
				ReaUserMessage(this.Info.ProgressID); // 此方法不要随意挪动位置，测试中要用到

				// WakeStatus is a flag string: a first character of '1' enables internal reminders
				// and a second of '1' enables text messages. For example, "11" enables both and
				// "10" only internal ones; strings shorter than two enable neither.
				string autoMevent = this.CurrStep.Info.WakeStatus ?? "";//自动运行插件
				short messageType = short.Parse((autoMevent == null || autoMevent.Equals("")) ? ("0") : (autoMevent));
				long fromuser = this.Info.UserID;

				#region 系统内部提醒
				if (autoMevent.Length >= 2 && autoMevent.Substring(0, 1) == "1")
				{
					FlowStep step = action.AftStep;
					StringBuilder sbusers = new StringBuilder();
					// Recipients in the session's comma-separated NextUsers list take precedence
					// over the users configured on the action's next step.
					if (System.Web.HttpContext.Current.Session != null && System.Web.HttpContext.Current.Session["NextUsers"] != null)
					{
						sbusers.Append(System.Web.HttpContext.Current.Session["NextUsers"].ToString());
					}
					else
					{
						for (int i = 0; step.Users != null && i < step.Users.Length; i++)
						{
							if (i > 0) sbusers.Append(",");
							sbusers.Append(step.Users[i].Info.UserID);
						}
					}
					// Entries that do not convert to a positive id are skipped. Each reminder
					// links to the progress's BusinessID and carries this activity's ID as its
					// work id, which ReaUserMessage later matches.
					string[] tousers = sbusers.ToString().Split(',');
					SystemTimeMessage smsg = new SystemTimeMessage();
					for (int i = 0; tousers != null && i < tousers.Length; i++)
					{
						long toUser = PublicFuction.CNullToInt64(tousers[i]);
						if (toUser > 0)
						{
							string date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            string channelLink = "javascript:top.ServiceOpen(IPATH+'/Mobile/ServiceRoute.aspx?ID=" + CurrProgress.Info.BusinessID + "');";
							
							smsg.add(toUser.ToString(), fromuser.ToString(), "事件（" + CurrProgress.Info.Title + "）需要您处理", channelLink, "WF", this.Info.ID.ToString(), date, date, "工作流程中添加的工作提醒！");
						}
						this.Info.MessageID = 0;
						this.save();
					}
				}
				#endregion

				#region 系统手机短信提醒
				if (autoMevent.Length >= 2 && autoMevent.Substring(1, 1) == "1")
				{
					FlowStep step = action.AftStep;
					StepUser[] users = step.Users;
					//给每个用户发短信
					if (System.Web.HttpContext.Current.Session != null && System.Web.HttpContext.Current.Session["NextUsers"] != null)
					{
						// Session ids are passed as a parameter, while configured step users are
						// written into the SQL text. Only users with UserStatus 1 and a matching
						// row get a message, signed with the session's UserName.
						string[] _userid = System.Web.HttpContext.Current.Session["NextUsers"].ToString().Split(',');
						for (int i = 0; i < _userid.Length; i++)
						{
							string sql = "select MobilePhone from system_users where UserStatus=1 And userid=@UserID";
							ParameterList _list = new ParameterList();
							_list.addParameter("@UserID", SqlDbType.VarChar, 50, _userid[i]);
							DataTable table = new DataTable();
							DataSource.Query(sql, _list, table);
							if (table != null && table.Rows != null && table.Rows.Count > 0)
							{
								string moblie = table.Rows[0]["MobilePhone"].ToString();
								string actName = System.Web.HttpContext.Current.Session["UserName"].ToString();
								SystemSendMobile _sys = new SystemSendMobile();
								_sys.SysSend(moblie.ToString(), "事件\"" + CurrProgress.Info.Title + "\"需要您处理\n----" + actName);
							}
						}
					}
					else
					{
						for (int i = 0; users != null && i < users.Length; i++)
						{
							string sql = "select MobilePhone from system_users where UserStatus=1 And userid=" + users[i].Info.UserID;
							DataTable table = new DataTable();
							DataSource.Query(sql, null, table);
							if (table != null && table.Rows != null && table.Rows.Count > 0)
							{
								string moblie = table.Rows[0]["MobilePhone"].ToString();
								string actName = System.Web.HttpContext.Current.Session["UserName"].ToString();
								SystemSendMobile _sys = new SystemSendMobile();
								_sys.SysSend(moblie.ToString(), "事件\"" + CurrProgress.Info.Title + "\"需要您处理\n----" + actName);
							}
						}
					}
				}
				#endregion
			}
			// Clearing NextUsers keeps one recipient list from carrying over to the next action in
			// the same session.
			if (System.Web.HttpContext.Current.Session != null)
			{
				System.Web.HttpContext.Current.Session["NextUsers"] = null;
			}
		}

		/// <summary>
		/// 在执行了一个动作后设置一个消息显示（根据指定用户）
		/// </summary>
		public void setMessage(string nextuser)
		{
			// Works like setMessage(Action) but skips the forward check, takes recipients from
			// nextuser as a comma-separated id list, and sends as SystemUsers.UserID. It does not
			// touch the session's NextUsers entry.
			ReaUserMessage(this.Info.ProgressID); // 此方法不要随意挪动位置，测试中要用到

			string autoMevent = this.CurrStep.Info.WakeStatus ?? "";//自动运行插件
			short messageType = short.Parse((autoMevent == null || autoMevent.Equals("")) ? ("0") : (autoMevent));

			#region 系统内部提醒
			if (autoMevent.Length >= 2 && autoMevent.Substring(0, 1) == "1")
			{
				string[] tousers = nextuser.ToString().Split(',');
				SystemTimeMessage smsg = new SystemTimeMessage();
				for (int i = 0; tousers != null && i < tousers.Length; i++)
				{
					long toUser = PublicFuction.CNullToInt64(tousers[i]);
					if (toUser > 0)
					{
						string date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        string channelLink = "javascript:top.ServiceOpen(IPATH+'/Mobile/ServiceRoute.aspx?ID=" + CurrProgress.Info.BusinessID + "');";

						smsg.add(toUser.ToString(), SystemUsers.UserID.ToString(), "事件（" + CurrProgress.Info.Title + "）需要您处理", channelLink, "WF", this.Info.ID.ToString(), date, date, "工作流程中添加的工作提醒！");

					}
					this.Info.MessageID = 0;
					this.save();
				}
			}
			#endregion

			#region 系统手机短信提醒
			if (autoMevent.Length >= 2 && autoMevent.Substring(1, 1) == "1")
			{
				//给每个用户发短信
				string[] _userid = nextuser.ToString().Split(',');
				for (int i = 0; i < _userid.Length; i++)
				{
					string sql = "select MobilePhone from system_users where UserStatus=1 And userid=@UserID";
					ParameterList _list = new ParameterList();
					_list.addParameter("@UserID", SqlDbType.VarChar, 50, _userid[i]);
					DataTable table = new DataTable();
					DataSource.Query(sql, _list, table);
					if (table != null && table.Rows != null && table.Rows.Count > 0)
					{
						string moblie = table.Rows[0]["MobilePhone"].ToString();
						string actName = System.Web.HttpContext.Current.Session["UserName"].ToString();
						SystemSendMobile _sys = new SystemSendMobile();
						_sys.SysSend(moblie.ToString(), "事件\"" + CurrProgress.Info.Title + "\"需要您处理\n----" + actName);
					}
				}
			}
			#endregion

		}

		/// <summary>
		/// 得到最大的ID
		/// </summary>
		/// <returns></returns>
		private long getMaxId()
		{
			// Selects the row holding the largest SubProgressID of this progress. With no rows,
			// the subquery yields 0, nothing matches, and 0 is returned, so the first inserted
			// activity gets SubProgressID 1.
			string strSql = string.Format("SELECT * FROM WF_SubProgress WITH(NOLOCK) " +
							"WHERE progressId={0} and subProgressId in (select isnull(max(subProgressId),0) as subProgressId from wf_subprogress WITH(NOLOCK) where progressid={0})", info.ProgressID);
			DataTable dt = new DataTable();
			DataSource.Query(strSql, null, dt);
			List<ESubProgress> lsInfo = PublicFunction.GetEntityFromDataTable<ESubProgress>(dt);
			if (lsInfo != null && lsInfo.Count > 0)
			{
				return lsInfo[0].SubProgressID;
			}
			return 0;
		}

		/// <summary>
		/// 将实体的实例数据保存到数据库中。
		/// 如果实体在数据库中已经存在的则更新当前的数据到数据库。
		/// 否则在数据库中新增当前实例的数据。
		/// </summary>
		public void save()
		{
			// A DealDate left at DateTime.MinValue becomes 1900-1-1 before writing, because SQL
			// Server datetime cannot hold year 1.
			if (info.DealDate == DateTime.MinValue)
			{
				info.DealDate = PublicFuction.CStrToDate("1900-1-1");
			}
			// Stored rows are updated through PROC_WF_SubProgress_Update with every field, matched
			// by @ID.
			if (IsPersistent)
			{
				ParameterList _list = new ParameterList();
				_list.addParameter("@ProgressID", SqlDbType.BigInt, 8, info.ProgressID);
				_list.addParameter("@SubProgressID", SqlDbType.BigInt, 8, Info.SubProgressID);
				_list.addParameter("@FlowID", SqlDbType.BigInt, 8, Info.FlowID);
				_list.addParameter("@StepID", SqlDbType.BigInt, 200, Info.StepID);
				_list.addParameter("@UserID", SqlDbType.BigInt, 8, Info.UserID);
				_list.addParameter("@OperatorStatus", SqlDbType.Int, 4, Info.OperatorStatus);
				_list.addParameter("@Advice", SqlDbType.VarChar, 4000, Info.Advice);
				_list.addParameter("@MessageID", SqlDbType.BigInt, 8, Info.MessageID);
				_list.addParameter("@WakeUserID", SqlDbType.VarChar, 4000, Info.WakeUserID);
				_list.addParameter("@WakeCount", SqlDbType.BigInt, 8, Info.WakeCount);
				_list.addParameter("@StartDate", SqlDbType.DateTime, 50, Info.StartDate);
				_list.addParameter("@DealDate", SqlDbType.DateTime, 50, Info.DealDate);
				_list.addParameter("@Flag", SqlDbType.Int, 4, Info.Flag);
				_list.addParameter("@ID", SqlDbType.BigInt, 8, Info.ID);
				ReturnCode res = DataSource.RunProc("PROC_WF_SubProgress_Update", _list);
			}
			else
			{
				// New rows take the next SubProgressID after the progress's current maximum, so a
				// maximum of 3 gives 4.
				info.SubProgressID = this.getMaxId() + 1;
				ES.Framework.Data.Runtime.GetFactory().Insert(info);
			}
		}

		/// <summary>
		/// Two stored activities are equal when they share an ID; otherwise only the same reference
		/// counts as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Activity)
			{
				Activity temp = obj as Activity;
				if (temp.IsPersistent && this.IsPersistent)
				{
					return base.Equals(obj) || (this.Info.ID == temp.Info.ID);
				}
				else
				{
					return base.Equals(obj);
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the reference-based hash inherited from object.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
