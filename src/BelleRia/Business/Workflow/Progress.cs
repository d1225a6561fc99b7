/*
 * Wraps one WF_MainProgress record held in the info entity and works out its state from the
 * WF_SubProgress rows of the same ProgressID. Each state property runs a new query on every
 * access, so values reflect the database at that moment. The doAction variants let an Activity
 * carry out the action first, then re-read the begin, end and current activities, choose a new
 * ProgressStatus and save(). The long-actionId overload also calls UpdateBusinessStatus, which
 * caches the style catalog in fu, runs ServiceAction and the private doAction(EFlowStep) to push
 * order status through ESB.doAction, and then updates the business table or runs a
 * catalog-specific stored procedure.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;

using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.Entities;
using BelleRia.Entities.Workflow;
using BelleRia.Log;
using BelleRia.Tools;

namespace BelleRia.Business.Workflow
{
	public class Progress
	{
        /// <summary>
        /// Used only in the catch block of doAction(Activity, long, EInformation), where it records
        /// exceptions thrown while the new status is being worked out.
        /// </summary>
        BelleRia.Log.ILogger dbLog = new BelleRia.Log.DBLogger();
        /// <summary>
        /// Every constructor assigns this field, falling back to a new empty entity, so the
        /// properties and methods below dereference it without null checks.
        /// </summary>
        EMainProgress info;
        /// <summary>
        /// Backing field for _StyleCatalog. AfterAccept and UpdateBusinessStatus write it, and the
        /// private doAction(EFlowStep) reads it to pick the KindID. While it is still null, that
        /// switch matches no case.
        /// </summary>
        string fu;
		#region  构造方法
		/// <summary>
		/// 类Progress的基本构造函数。
		/// </summary>
		public Progress()
		{
            // While IsPersistent is false, save() takes the stored-procedure insert branch instead
            // of the factory update.
            info = new EMainProgress();
        }

        /// 通过流程的流水号来提取流程信息        
        public Progress(long progressId)
		{
            string str_p = "progressId = " + progressId;
            string sql = @"SELECT * FROM  WF_MainProgress WITH(nolock) where " + str_p;
            DataTable dt = new DataTable();
            BelleRia.DataSource.Query(sql, null, dt);
            // Maps every returned row to an entity, but only the first one is kept as info.
            System.Collections.Generic.List<EMainProgress> MainPrograms = PublicFunction.GetEntityFromDataTable<EMainProgress>(dt);
            if (MainPrograms.Count > 0)
                info = MainPrograms[0];

            // When no row matches, the field is still null here and is replaced by an empty
            // entity. An unknown id therefore gives a non-persistent Progress instead of throwing.
            if (info == null)
            {
                info = new EMainProgress();
            }
        }

		/// 创建一个与一个真实Info绑定的逻辑对象		
		public Progress(EMainProgress progressInfo)
		{
			if (progressInfo != null)
			{
				info = progressInfo;
			}
			else
			{
                info = new EMainProgress();
			}
		}
		#endregion

		#region  公共方法，属性
		/// <summary>
		/// 真实性属性，指示Progress是否与一个已经存在的真实的流程记录
		/// </summary>
		public Boolean IsPersistent
		{
			// Persistence is judged by info.ID, while every query in this class filters on
			// info.ProgressID. These are two separate fields of the entity.
			get{ return info.ID > 0;}
		}
    
		/// <summary>
		/// 流程逻辑对象的真实信息实体
		/// </summary>
        public EMainProgress Info
		{
			get{return info;}
		}

		/// <summary>
		/// 流程状态
		/// </summary> 
		public ProgressStatusType Status
		{
			// Casts the stored short directly to the enum without validation. A value outside the
			// enum matches none of the status checks below, so IsBegin and IsEnd are both false
			// for it.
			get{return (ProgressStatusType)info.ProgressStatus;}
		}

		/// <summary>
		/// 指示流程是否开始,即*开始媒体及以后的所有请假流程节点都未办理。
		/// </summary>
		public Boolean IsBegin
		{
			get{return (Status == ProgressStatusType.Wait);}
		}

		/// <summary>
		/// 指示流程是否结束,非终止或完成
		/// </summary>
		public bool IsEnd
		{
            // Pause, Hasten and Run all count as not ended. Only Finish or Cancel make this true.
            get { return (Status == ProgressStatusType.Finish || Status == ProgressStatusType.Cancel); }
		}

		/// <summary>
		/// 流程重复次数
		/// </summary>
		public Int32 RepeatTime
		{
			get
			{
				if (IsPersistent)
				{
                    string whereClause = "progressid=" + info.ProgressID + " and OperatorStatus=" + (short)OperatorStatusType.Repeat;
                    string sql = @"SELECT * FROM  WF_SubProgress WITH(nolock) where " + whereClause;
                    DataTable dt = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dt);
                    // Rows are turned into dictionaries only so they can be counted; the returned
                    // list is never null. For example, three sub-progress rows in Repeat status
                    // give a RepeatTime of 3.
                    System.Collections.ArrayList list = DataArrayList(dt);
                    return (list != null ? list.Count : 0);
				}
				else return 0;
			}
		}

		/// <summary>
		/// 返回流程的逻辑类对象
		/// </summary>
		public Flow CurrFlow
		{
			// Constructs a new Flow on every access, so isClose and other callers pay for a fresh
			// lookup each time.
			get{return new Flow(info.FlowID);}
		}
		
		/// <summary>
		/// 返回流程的所有办理节点阵列。
		/// </summary>
		public Activity[] Activitys
		{
			get
			{
				if (IsPersistent)
				{
                    string whereClause = "progressId = " + info.ProgressID;
                    string orderBy = "progressId,subProgressId";
                    // Ordered by subProgressId, so the array index follows ascending
                    // subProgressId.
                    string sql = @"SELECT * FROM  WF_SubProgress WITH(nolock) where " + whereClause + " order by " + orderBy;
                    DataTable dt = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dt);
                    System.Collections.ArrayList list = new System.Collections.ArrayList(PublicFunction.GetEntityFromDataTable<ESubProgress>(dt));
                    // Returns null rather than an empty array when there are no rows, so callers
                    // must check for null before reading Length.
                    if (list != null && list.Count>0)
					{
						Activity[] acts= new Activity[list.Count];
						for (int i = 0;i < list.Count;i++)
						{
							acts[i] = new Activity(list[i] as ESubProgress);
						}
						return acts;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// 流程的头节点对象
		/// </summary>
		public Activity BeginActivity
		{
			get
			{
				if (IsPersistent)
				{
                    // The head activity is the single sub-progress row with the smallest
                    // subProgressId for this progress.
                    string whereClause = "progressId = " + info.ProgressID + " and subProgressId in (select min(subprogressid) as subprogressid from wf_subprogress where progressId=" + info.ProgressID + ")";
                    string orderBy = "progressId,subProgressId";
                    string sql = @"SELECT * FROM  WF_SubProgress WITH(nolock) where " + whereClause + " order by " + orderBy;
                    DataTable dt = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dt); 
                    System.Collections.Generic.List<ESubProgress> list = PublicFunction.GetEntityFromDataTable<ESubProgress>(dt);
                    // Returns null when the progress has no sub-progress rows.
                    if (list.Count > 0)
                    {
                        return new Activity(list[0]);
                    }
				}
				return null;
			}
		}

		/// <summary>
		/// 流程完成时的终节点
		/// </summary>
		public Activity[] EndActivitys
		{
			get
			{
				if (IsPersistent)
				{
                    // An end activity is either a row in Next status, or a row in Ok status whose
                    // step is flagged End in wf_flowstep for this flow and whose ActionFlag is
                    // neither sysRecedeBack nor sysAssignOwner. Status codes are compared as
                    // quoted strings.
                    string whereClause = "progressId = " + info.ProgressID + " and (operatorstatus ='" + (short)OperatorStatusType.Next + "'  or  (operatorstatus='" + (short)OperatorStatusType.Ok + "' and stepid in (select stepid from wf_flowstep where flowid=" + info.FlowID + " and stepFlag = " + (short)StepFlagType.End + ") and ActionFlag!='sysRecedeBack' and ActionFlag!='sysAssignOwner' ))";
                    string orderBy = "progressId,subProgressId";
                    string sql = @"select * from  wf_subprogress with(nolock) where " + whereClause + " Order By " +orderBy;
                    DataTable dt = new DataTable();
                    BelleRia.DataSource.Query(sql, null, dt);
                    System.Collections.ArrayList list = new System.Collections.ArrayList(PublicFunction.GetEntityFromDataTable<ESubProgress>(dt));
                    if (list != null && list.Count>0)
					{
						Activity[] acts= new Activity[list.Count];
						for (int i = 0;i < list.Count;i++)
						{
							acts[i] = new Activity(list[i] as ESubProgress);
						}
						return acts;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// 流程目前的所有活动阵列
		/// </summary>
		public Activity[] CurrActivitys
		{
			get
			{
				if (IsPersistent)
				{
                    Activity[] acts = null;
					// While the progress is still in Wait, the result is a one-element array
					// holding BeginActivity. That element itself is null if no sub-progress row
					// exists.
					if (Status == ProgressStatusType.Wait) //已建立还没办理
					{
                        acts = null;
						acts = new Activity[1];
						acts[0] = BeginActivity;
						return (acts);
					}
					else if (Status == ProgressStatusType.Cancel || Status == ProgressStatusType.Finish)//终止 完成
					{
						return null;
					}
					else if (Status == ProgressStatusType.Hasten || Status == ProgressStatusType.Pause || Status == ProgressStatusType.Run)
					{
						//操作状态为:催办,暂停,运行
                        string whereClause = "progressId = " + info.ProgressID + " and (not operatorstatus in ('" + (short)OperatorStatusType.Next + "','" + (short)OperatorStatusType.Ok + "','" + (short)OperatorStatusType.Repeat + "')     )";
                        // Current activities are the rows whose OperatorStatus is none of Next, Ok
                        // or Repeat. Status values other than the ones checked here fall through
                        // and return null.
                        string orderBy = "progressId,subProgressId";
                        string sql = @"SELECT * FROM  WF_SubProgress WITH(nolock) where " + whereClause + " order by " + orderBy;
                        DataTable dt = new DataTable();
                        BelleRia.DataSource.Query(sql, null, dt);
                        System.Collections.ArrayList list = new System.Collections.ArrayList(PublicFunction.GetEntityFromDataTable<ESubProgress>(dt));
                        if (list != null && list.Count>0)
						{
							acts = new Activity[list.Count];
							for (int i = 0;i < list.Count;i++)
							{
								acts[i] = new Activity(list[i] as ESubProgress);
							}
							return acts;
						}
					}
				}
				return null;
			}
		}

        /// 流程是否报修关闭

        public Boolean isClose
        {
            get
            {
                // Finds the catalog URL entry for the current flow's FlowCatalog, which gives the
                // business table and key column. It then reads closeFlag from the row whose key
                // equals info.BusinessID.
                string whereClause = "StyleCatalog='" + CurrFlow.Info.FlowCatalog + "'";

                ECatalogURL eCatalogURL = Runtime.GetFactory().GetObject(typeof(ECatalogURL), whereClause) as ECatalogURL;
                string sql = @"select closeFlag from " + eCatalogURL.DBTableName + " where " + eCatalogURL.DBKey + "=" + info.BusinessID;
                DataTable dt = new DataTable();
                BelleRia.DataSource.Query(sql, null, dt);
               
                if (dt != null && dt.Rows != null && dt.Rows.Count>0)
                {
                    // True only when the flag's string form is exactly "1". A missing row also
                    // yields false.
                    return dt.Rows[0]["closeFlag"].ToString().Equals("1");
                }
                else
                {
                    return false;
                }
            }
        }
		/// 具体业务对象是否可以修改
		public bool CanModify
		{
			// Editable only while the progress is still in Wait and no sub-progress row was ever
			// repeated. RepeatTime runs its own query on each call.
			get{return IsBegin && !(RepeatTime > 0);}
		}
		#endregion

        /// 流程处理方法之评论
        /// <param name="activity"></param>
        /// <param name="information"></param>
        /// <returns>操作是否成功</returns>
        public bool doCommend(Activity activity, EInformation information)
        {
            //根据请求过来的信息来更新被办理的节点信息
            string commendSql = " Declare @ProgressID bigint,@StepID bigint,@UserID bigint \n" +
            "Select @ProgressID=" + info.ProgressID + ",@StepID=" + activity.CurrStep.Info.StepID + ",\n" +
            "@UserID=" + information.UserId + "\n" +
            "Update WF_SubProgress \n" +
            "Set OperatorStatus=4,DealDate=GetDate(),UserID=@UserID,Advice=@Advice\n" +
            "Where ProgressID=@ProgressID And StepID=@StepID\n" +
            "Update WF_MainProgress \n" +
            "Set ProgressStatus=5,EndDate=GetDate() \n" +
            "Where ProgressID=@ProgressID\n";
            // The progress, step and user ids are written into the SQL text, while Advice is bound
            // as a parameter. A null Advice is sent as an empty string.
            ParameterList paramList = new ParameterList();
            paramList.addParameter("@Advice", SqlDbType.VarChar, 500, (object)information.Advice ?? string.Empty);
            DataSource.Execute(commendSql, paramList);
            // Reports true whatever Execute returns. The in-memory info is not refreshed, so
            // Status keeps its old value until the object is reloaded.
            return true;
        }
		/// 流程处理方法
		/// <param name="activity"></param>
		/// <param name="action"></param>
		/// <param name="information"></param>
		/// <returns>操作是否成功</returns>
		public bool doAction(Activity activity,Action action,EInformation information)
		{
			// The activity performs the action first. If it fails, nothing about the main record
			// changes and no save happens.
			if(!activity.doAction(action.Info.ActionID,information)) return false;
			// These queries run after the activity's write, so they see the sub-progress rows as
			// the action left them.
			Activity begin_act=BeginActivity;
			Activity[] end_act=EndActivitys;
			Activity[] curr_act=CurrActivitys;

            // Precedence: an unpersisted or unfinished head activity gives Run; otherwise any open
            // current activity gives Hasten; otherwise any end activity gives Finish; if none
            // apply, the status stays as it was. For example, a finished head with no open rows
            // and one Next row ends up as Finish.
            if (!begin_act.IsPersistent || !begin_act.IsEnd) //开始没办理
			{
				info.ProgressStatus = (short)ProgressStatusType.Run;
			}
			else if (curr_act != null && curr_act.Length>0) //当前节点存在
			{
				info.ProgressStatus=(short)ProgressStatusType.Hasten;
			}
			else if (end_act != null && end_act.Length>0) //终点
			{
				ProgressStatusType status=ProgressStatusType.Finish;
				info.ProgressStatus=(short)status;

			}

			// Any exception from save() is swallowed and reported as false.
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
		/// 新流程处理方法,方法名与2.8.4版本冲突,因此修改方法证名,为父类函数无影响,谁调用谁去修改
		public bool doActionNew(Activity activity, long ActionID,EInformation information)
		{
			// Same status selection and save handling as doAction(Activity, Action, EInformation),
			// but takes the action id directly instead of reading it from an Action object.
			if(!activity.doAction(ActionID,information)) return false;
			Activity begin_act=BeginActivity;
			Activity[] end_act=EndActivitys;
			Activity[] curr_act=CurrActivitys;
			if (!begin_act.IsPersistent || !begin_act.IsEnd) //开始没办理
			{
				info.ProgressStatus = (short)ProgressStatusType.Run;
			}
			else if (curr_act != null && curr_act.Length>0) //当前节点存在
			{
				info.ProgressStatus=(short)ProgressStatusType.Hasten;
			}
			else if (end_act != null && end_act.Length>0) //终点
			{
				ProgressStatusType status=ProgressStatusType.Finish;
				info.ProgressStatus=(short)status;

			}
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
		/// <正式方法 DOAction允许多个分支执行，改此方法仅允许一个分支执行
        /// 流程处理方法
        /// <param name="activity"></param>
        /// <param name="action"></param>
        /// <param name="information"></param>
        /// <returns>操作是否成功</returns>
        public bool doAction2(Activity activity, Action action, EInformation information)
        {
            // Same precedence as doAction, except that the end branch inspects each end activity
            // in turn before settling on Finish.
            if (!activity.doAction(action.Info.ActionID, information)) return false;
            Activity begin_act = BeginActivity;
            Activity[] end_act = EndActivitys;
            Activity[] curr_act = CurrActivitys;
            if (!begin_act.IsPersistent || !begin_act.IsEnd) //开始没办理
            {
                info.ProgressStatus = (short)ProgressStatusType.Run;
            }
            else if (curr_act != null && curr_act.Length > 0) //当前节点存在
            {
                info.ProgressStatus = (short)ProgressStatusType.Hasten;
            }
            else if (end_act != null && end_act.Length > 0) //终点
            {
                ProgressStatusType status = ProgressStatusType.Finish;
                // The first end activity that is not ended makes the status Run; the first one in
                // Stop makes it Cancel. Whichever comes first wins. For example, [Ok ended, not
                // ended] gives Run, and [Stop, not ended] gives Cancel.
                for (int i = 0; i < end_act.Length; i++)
                {
                    if (!end_act[i].IsEnd)
                    {
                        status = ProgressStatusType.Run;
                        break;
                    }
                    if (end_act[i].Status == OperatorStatusType.Stop)
                    {
                        status = ProgressStatusType.Cancel;
                        break;
                    }
                }
                info.ProgressStatus = (short)status;

            }

            // Unlike the other variants, a failure in save() propagates to the caller instead of
            // turning into false.
            try
            {
                save();
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }
		public bool doAction(Activity activity,long actionId,EInformation information)
		{
            try
            {
                Action tmpAction = new Action();
                // The out argument replaces tmpAction with the action the activity actually ran,
                // so its flags drive the status choice below.
                if (!activity.doAction(actionId, information, out tmpAction)) return false;
                Activity begin_act = BeginActivity;
                Activity[] end_act = EndActivitys;
                Activity[] curr_act = CurrActivitys;
                //ActionFlag=5是强制完成的服务收尾工作
                if (tmpAction.Info != null && tmpAction.Info.ActionFlag == '5')
                {
                    info.ProgressStatus = (short)ProgressStatusType.Finish;
                    info.EndDate = DateTime.Now;
                }
                else if (!begin_act.IsPersistent || !begin_act.IsEnd) //开始没办理
                {
                    info.ProgressStatus = (short)ProgressStatusType.Run;
                }
                else if (end_act != null && end_act.Length > 0) //终点
                {
                    ProgressStatusType status = ProgressStatusType.Finish;
                    for (int i = 0; i < end_act.Length; i++)
                    {
                        if (!end_act[i].IsEnd)
                        {
                            status = ProgressStatusType.Run;
                            break;
                        }
                        if (end_act[i].Status == OperatorStatusType.Stop)
                        {
                            status = ProgressStatusType.Cancel;
                            break;
                        }
                        // An end activity in Finish status stamps EndDate and stops the loop; the
                        // status stays Finish. Rows after it are not examined.
                        if (end_act[i].Status == OperatorStatusType.Finish)
                        {
                            info.EndDate = DateTime.Now;
                            break;
                        }
                    }
                    info.ProgressStatus = (short)status;
                }
                else if (curr_act != null && curr_act.Length > 0) //当前节点存在
                {
                    info.ProgressStatus = (short)ProgressStatusType.Hasten;
                }
                else if (tmpAction.IsChangeStatus && tmpAction.AftStepStatus == OperatorStatusType.Finish)
                {
                    info.ProgressStatus = (short)ProgressStatusType.Finish;
                    info.EndDate = DateTime.Now;
                }
                // CurrentStep moves to the action's JumpStep only for ActionFlag '2' or '3'; for
                // any other flag it keeps its previous value.
                info.CurrentStep = tmpAction != null && tmpAction.Info != null && (tmpAction.Info.ActionFlag == '2' || tmpAction.Info.ActionFlag == '3') ? tmpAction.Info.JumpStep : info.CurrentStep;

                // ProgressStatus is a short, so the enum is converted to Int16 for the comparison.
                if (info.ProgressStatus == Convert.ToInt16(ProgressStatusType.Finish))
                {
                    //OaMytask_单据办理完成后删除这个单据的办理人信息
                    Activity.ReaUserMessage(info.ProgressID);
                }
            }
            catch(Exception e)
            {
                // Any exception from the status logic is only logged. Execution continues to
                // save(), so whatever part of info was already changed is still written.
                dbLog.LogDebugTime("方法doAction:"+e.Message+","+e.Source+","+e.StackTrace);
            }
			try
			{
				// The main record is saved before UpdateBusinessStatus runs. A false from that
				// call makes this method return false even though the progress row has already
				// been updated.
				save();
                if (!this.UpdateBusinessStatus(actionId,activity.CurrStep.Info)) return false;
				return true;
			}
			catch
			{
				return false;
			}
		}
		 
		/// 撤消流程中当前节点的办理操作结果
		/// <param name="activity"></param>
		public bool undoAction(Activity activity)
		{
			// Refuses while the progress is still in Wait. Because of short-circuiting,
			// activity.undoAction() is not called at all in that case.
			if (IsBegin || !activity.undoAction()) return false;

			// After a successful undo, the status is set to Hasten no matter what it was before.
			info.ProgressStatus=(short)ProgressStatusType.Hasten;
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
        /// Loads the entity with the largest progressId through the factory. The isnull makes the
        /// subquery yield 0 on an empty table, and the method returns 0 when no entity comes back.
        /// </summary>
        private long getMaxId()
        {
            string whereClause = "progressId in (select isnull(max(progressId),0) as progressId from wf_mainProgress)";
            EMainProgress eProgram = Runtime.GetFactory().GetObject(typeof(EMainProgress), whereClause) as EMainProgress;
            if (eProgram != null)
            {
                return eProgram.ProgressID;
            }
            else
                return 0;
        }

        /// 在工作流领导表态执行后及时将O2O表中服务事务状态更新
        public bool IsESBService(long ID, ref ESB.WorkStatus ServiceState)
        {
            // Convenience overload that checks the service without the isDismantling NWCode
            // filter.
            return IsESBService(ID, ref ServiceState, false);
        }
        /// 在工作流领导表态执行后及时将O2O表中服务事务状态更新
        public bool IsESBService(long ID, ref ESB.WorkStatus ServiceState, bool isDismantling)
        {
            // The ID is bound as a parameter. With isDismantling set, the row must also carry that
            // NWCode, otherwise the method reports false.
            string sql = "Select ID,ServiceState From SR_Services Where ID=@ID ";
            if (isDismantling)
            {
                sql += "And NWCode='2520'";
            }
            DataTable dtService = new DataTable();
            ParameterList paraService = new ParameterList();
            paraService.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            BelleRia.DataSource.Query(sql, paraService, dtService);
            if (dtService.Rows.Count > 0)
            {
                // Maps the stored ServiceState to a WorkStatus: 0, 1 and any unlisted value give
                // 待处理; 2 and 6 give 处理中; 7 gives 已完成; 3 and 8 give 已评价; 4 gives 作废. For example, a
                // stored 5 falls to the default and yields 待处理.
                switch (PublicFuction.CNullToInt(dtService.Rows[0]["ServiceState"]))
                {
                    case 0://待确认 
                    case 1://已排单
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.待处理;
                        break;
                    case 2://已接单
                    case 6://重新处理
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.处理中;
                        break;
                    case 7://已完成
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.已完成;
                        break;
                    case 3://已反馈
                    case 8://已联系 视同已评价
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.已评价;
                        break;
                    case 4://已作废
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.作废;
                        break;
                    default://待联系 
                        ServiceState = BelleRia.Tools.ESB.WorkStatus.待处理;
                        break;
                }
                // Logged only when a row was found. When no row is found, ServiceState keeps the
                // caller's value and the method returns false.
                SystemOperationLog log = new SystemOperationLog();
                log.add(string.Format("O2O更新事务状态:{0}", ServiceState));
                return true;
            }
            else
                return false;
        }
        //缓存待办理流程类型（在办理申请时令t=procesylog）
        private string _StyleCatalog
        {
            get { return fu; }
            set { fu = value; }
        }
        //取步骤名称
        private string StepName(long StepID)
        {
            // Returns the first column of the first matching step in the current flow, or an empty
            // string when the step does not exist.
            string sql = string.Format("Select StepName From WF_FlowStep with(nolock) Where FlowID={0} And StepID={1} \n", info.FlowID, StepID);
            DataTable dtTable = new DataTable();
            BelleRia.DataSource.Query(sql, null, dtTable);
            if (dtTable.Rows.Count > 0)
                return dtTable.Rows[0][0].ToString();
            else
                return string.Empty;
        }
        /// <summary>
        /// 更新O2O表该服务事务状态
        /// </summary>
        /// <param name="Step">下个步骤</param>
        public ReturnCode AfterAccept(EFlowStep Step, string StyleCatalog)
        {
            // Caches the catalog so the private doAction can choose the KindID. Always returns
            // null.
            _StyleCatalog = StyleCatalog;
            doAction(Step);
            return null;
        }
        /// <summary>
        /// 操作申请
        /// </summary>
        /// <param name="Step">下个步骤</param>
        private void doAction(EFlowStep Step)
        {
            ESBProgress esbProgress = new ESBProgress();
            string BuildType = "";
            bool isBuild = false;//是否是预约单，是的话要同步工单类型
            bool isDismantling = false;//是否拆机报修
            DataTable dtService = new DataTable();
            string RelateServiceID = "";//工单链接服务流水号
            // Loads the business record together with every record that points to it through
            // RelateID, ordered by ID. The row count and the RelateID values decide the branches
            // below.
            string sql = string.Format("select RelateID,servicesid,NWCode from SR_Services with(nolock)  where ID={0} or RelateID={1} order by ID Asc", info.BusinessID, info.BusinessID);
            BelleRia.DataSource.Query(sql, null, dtService);
            if (dtService != null && dtService.Rows.Count > 0)
            {
                RelateServiceID = PublicFuction.CNullToStr(dtService.Rows[0]["RelateID"]);
                // A single row with a positive RelateID is handled as a booking. The record it
                // points to must then exist with that NWCode, or nothing is sent.
                if (dtService.Rows.Count == 1 && PublicFuction.CNullToInt64(dtService.Rows[0]["RelateID"]) > 0)
                {//该单是预约单
                    isBuild = true;
                    // The table is replaced here. This does not affect the isDismantling check
                    // below, because RelateServiceID is already positive on this path and that
                    // check fails.
                    dtService = new DataTable();
                    BelleRia.DataSource.Query("select ID from SR_Services where ID=" + RelateServiceID + " and NWCode='2520'", null, dtService);
                    if (dtService != null && dtService.Rows.Count <= 0) return;
                }
                else if (dtService.Rows.Count > 1 && PublicFuction.CNullToInt64(dtService.Rows[1]["RelateID"]) > 0)
                {
                    // With several rows and a positive RelateID on the second one, the first row's
                    // NWCode must convert to 2520, otherwise the method stops without sending.
                    isBuild = true;
                    if (PublicFuction.CNullToInt64(dtService.Rows[0]["NWCode"]) != 2520) return;

                }
                // A single row whose RelateID is empty or zero is treated as a dismantling
                // service, which adds the NWCode filter in IsESBService.
                if (dtService.Rows.Count == 1 && PublicFuction.CNullToInt64(RelateServiceID) == 0)
                {//该单是拆机服务
                    isDismantling = true;
                }
            }
            if (isBuild)
            {//是预约单同步预约单类型
                // Looks for records linked to the booking whose ServiceState is not 7, 3, 8 or 4,
                // the states mapped above to completed, evaluated and void.
                if (!string.IsNullOrEmpty(RelateServiceID))
                {
                    sql = string.Format(@"select * from  SR_Services with (nolock)  where (RelateID={0} or ID={0}) and ServiceState!=7 and ServiceState!=3 and ServiceState!=8 and ServiceState!=4", RelateServiceID);
                }
                else
                {
                    sql = string.Format(@"select * from  SR_Services with (nolock)  where (RelateID={0} or ID={0} ) and ServiceState!=7 and ServiceState!=3 and ServiceState!=8 and ServiceState!=4", info.BusinessID);
                }
                dtService = new DataTable();
                BelleRia.DataSource.Query(sql, null, dtService);
                // BuildType is "2" while any linked record is still open, and "7" otherwise.
                if (dtService != null && dtService.Rows.Count > 0)
                {//此时预约单关联未完成的单子
                    //送水维修
                    BuildType = "2";
                }
                else
                {
                    BuildType = "7";
                }
            }
            #region 工单状态
            ESB.WorkStatus ServiceState = ESB.WorkStatus.待处理;
            // Nothing is sent when the service row is missing or fails the dismantling filter.
            if (!IsESBService(info.BusinessID, ref ServiceState, isDismantling)) return;
            esbProgress.NWCode = "2520";
            // The catalog cached in fu selects the KindID. Any other value, including null, leaves
            // KindID at its default.
            switch (this._StyleCatalog)
            {
                case "W":
                    esbProgress.KindID = BelleRia.Tools.ESB.KindID.维修;
                    break;
                case "8":
                    esbProgress.KindID = BelleRia.Tools.ESB.KindID.投诉;
                    break;
                case "K":
                    esbProgress.KindID = BelleRia.Tools.ESB.KindID.其他;
                    break;
                case "J":
                    esbProgress.KindID = BelleRia.Tools.ESB.KindID.送水;
                    break;
            }
            esbProgress.OrderStatus = ServiceState;
            // The related record's id becomes the OrderID only for a booking with a non-empty
            // RelateServiceID; every other case uses BusinessID.
            if (!string.IsNullOrEmpty(RelateServiceID))
                esbProgress.OrderID = isBuild ? RelateServiceID : info.BusinessID.ToString();
            else
                esbProgress.OrderID = info.BusinessID.ToString();
            #endregion

            #region 客户描述
            dtService = new DataTable();
            // The remark is built in pieces: the feedback's CustomerIdea when ServiceState is "3",
            // otherwise the service Content, then "|" and the progress Title. A booking also
            // appends "|" and BuildType, so "Content|Title|2" is a typical result.
            BelleRia.DataSource.Query("select Content,ServiceState from SR_Services where ID=" + info.BusinessID.ToString(), null, dtService);
            if (dtService != null && dtService.Rows.Count > 0)
            {
                //客户反馈
                if (PublicFuction.CNullToStr(dtService.Rows[0]["ServiceState"]) == "3")
                {
                    dtService = new DataTable();
                    BelleRia.DataSource.Query("select CustomerIdea,Satisfaction from SR_Feedback where ServiceID=" + info.BusinessID.ToString(), null, dtService);
                    if (dtService != null && dtService.Rows.Count > 0)
                    {
                        esbProgress.Remark += dtService.Rows[0]["CustomerIdea"];
                        // The feedback's Satisfaction value is sent as the score; only the first
                        // feedback row is used.
                        esbProgress.Score = PublicFuction.CNullToInt64(dtService.Rows[0]["Satisfaction"]);
                    }
                }
                else//客户描述
                {
                    esbProgress.Remark += dtService.Rows[0]["Content"];
                }
                esbProgress.Remark += "|" + info.Title;
            }
            #endregion

            #region 更新工单预约状态
            if (isBuild)
            {//2、有状态工单调用并存入O2O工单日志
                esbProgress.Remark += "|" + BuildType; //存储到推送历史表中
            }
            #endregion
            esbProgress.NWCode = "2520";
            // Sends the assembled order status. This is the single outbound call of this method.
            BelleRia.Tools.ESB.doAction(esbProgress);

        }
        /// <summary>
        /// 打印流程时更新订单状态给O2O【当前任务环节】
        /// </summary>
        /// <param name="ServiceID"></param>
        public void SendOrderStatus(long ServiceID)
        {
            // Sends only the order id and mapped state, with no KindID or remark, and only when
            // the service row exists.
            ESB.WorkStatus ServiceState = ESB.WorkStatus.待处理;
            if (!this.IsESBService(ServiceID, ref ServiceState)) return;
            ESBProgress esbProgress = new ESBProgress();
            esbProgress.OrderID = ServiceID.ToString();
            esbProgress.OrderStatus = ServiceState;
            esbProgress.NWCode = "2520";
            ESB.doAction(esbProgress);
        }

        //当流程为保修和送水时，对相应的订单有一个状态追踪的处理
        private void ServiceAction(long StepID,EFlowStep Step)
        {
            // Passes the progress, the jump step, the current step and the flow to the
            // Services_Action procedure.
            ParameterList paramList = new ParameterList();
            long id = info.ProgressID;
            paramList.addParameter("@ProgressID", SqlDbType.BigInt, 0, id);
            paramList.addParameter("@JumpStep", SqlDbType.BigInt, 0, StepID);
            paramList.addParameter("@CurrStep", SqlDbType.Int, 0, Step.StepID);
            paramList.addParameter("@FlowID", SqlDbType.Int, 0, Step.FlowID);
            // The user comes from the web session's UserID, falling back to "1" when the session
            // has no such entry.
            paramList.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"] != null ? System.Web.HttpContext.Current.Session["UserID"].ToString() : "1");
            DataSource.RunProc("Services_Action", paramList);
        }
        /// <summary>
        /// 根据处理动作更新业务库业务状态
        /// </summary>
        private bool UpdateBusinessStatus(long actionid, EFlowStep Step)
        {
            try
            {
                // One batch reads the action's businessstatus and JumpStep for this flow, step and
                // action, plus the flow's style catalog, and returns them as a single row. Missing
                // values become an empty string or 0.
                string sql_Whole = @" declare @tablename varchar(100),
                     @dbkey varchar(100), @businessstatus varchar(2), 
                     @StyleCatalog varchar(2), 
                      @JumpStep  int 
                     select @businessstatus = isnull(businessstatus,''),@JumpStep=IsNull(JumpStep,0) from wf_stepaction   with(nolock)
                     where flowid = @FlowID and stepid = @StepID and actionid = @actionid

                     select @tablename=dbtablename, @dbkey = dbkey, @StyleCatalog = a.StyleCatalog from System_Style a  with(nolock), wf_flow b with(nolock), wf_catalogurl c with(nolock)
                   where a.styleid = b.styleid and a.stylecatalog = c.stylecatalog and b.flowid = @FlowID
                    select @businessstatus businessstatus, @StyleCatalog StyleCatalog,@JumpStep JumpStep ";

                DataTable tmpTable = new DataTable();
                ParameterList tmpParam = new ParameterList();
                tmpParam.addParameter("@FlowID", SqlDbType.BigInt, 0, info.FlowID);
                tmpParam.addParameter("@StepID", SqlDbType.BigInt, 0, Step.StepID);
                tmpParam.addParameter("@actionid", SqlDbType.BigInt, 0, actionid);
                DataSource.Query(sql_Whole, tmpParam, tmpTable);
                string bstatus = string.Empty;
                string styleCata = string.Empty;
                int JumpStep = 0;
                // Catalogs listed here are handled by stored procedures in the else branch instead
                // of the direct businessstatus update.
                string NonSpecial = "9ABCDEFGHI";//需要排除的
                if (tmpTable.Rows.Count > 0)
                {
                    bstatus = tmpTable.Rows[0][0].ToString();
                    styleCata = tmpTable.Rows[0][1].ToString();
                    JumpStep = PublicFuction.CNullToInt(tmpTable.Rows[0]["JumpStep"]);
                    // Caches the catalog so the private doAction below picks the matching KindID.
                    _StyleCatalog = styleCata;
                }
                var log = new SystemOperationLog();
                log.add(string.Format("报事类型:{0}，提交步骤：{1}，BusinessStatus：{2}", styleCata, JumpStep, bstatus));
                #region ESB状态追踪
                // Only the W, J, 8 and K catalogs run ServiceAction, using the JumpStep read from
                // wf_stepaction.
                switch (styleCata.ToUpper())
                {
                    case "W":
                    case "J":
                    case "8":
                    case "K":
                        this.ServiceAction(JumpStep, Step);
                        break;
                }
                #endregion
                var log2 = new SystemOperationLog();
                log2.add(string.Format("O2O同步事务状态:{0}", styleCata));
                // The order-status push runs for every catalog. It happens before the
                // business-status update, so it goes out even if that update later fails.
                this.doAction(Step);
                // IndexOf of an empty string returns 0. When the lookup returned no row, styleCata
                // stays empty, so the else branch runs and returns false because bstatus is empty
                // too.
                if (NonSpecial.IndexOf(styleCata) == -1)
                {
                    // Updates the businessstatus column of the flow's business table only if that
                    // table has such a column. Single quotes are stripped from the status before
                    // it is written into the dynamic statement.
                    sql_Whole = " declare @tablename varchar(100),@dbkey varchar(100),@businessstatus varchar(2) \n select @tablename=dbtablename,@dbkey = dbkey from System_Style a  with(nolock), wf_flow b with(nolock), wf_catalogurl c  with(nolock) \n where a.styleid = b.styleid and a.stylecatalog = c.stylecatalog and b.flowid = " + info.FlowID.ToString() + " \n if exists(select * from SysObjects a left join SysColumns b on a.id = b.id where a.name = @tablename and b.Name='businessstatus') \n  begin \n     exec ( 'update '+ @tablename + ' set businessstatus = ''' +'" + bstatus.Replace("'", "") + "' + '''  where ' + @dbkey + '= ' + '" + info.BusinessID.ToString() + " ' )\n end";
                    ReturnCode ret = new ReturnCode();

                    ret = DataSource.Execute(sql_Whole, null);
                    // A ReturnCode whose Code is not positive is turned into an exception, which
                    // the outer catch converts to false.
                    if (!(ret.Code > 0))
                        throw new Exception(ret.Summary);                    
                }
                else
                {
                    // The procedure-based catalogs need a non-empty business status; without one
                    // the method returns false before any procedure runs.
                    if (bstatus.Length == 0)
                    {
                        return false;
                    }
                    ReturnCode ret = new ReturnCode();
                    ParameterList tmpList = new ParameterList();
                    long id = info.ProgressID;
                    tmpList.addParameter("@ProgressID", SqlDbType.BigInt, 0, id);
                    tmpList.addParameter("@Status", SqlDbType.Int, 0, bstatus);
                    // Each catalog letter selects its own CRM procedure. B and G are in the list
                    // but have no branch, so ret stays the freshly constructed ReturnCode and only
                    // its default Code is checked.
                    if (styleCata.Equals("9"))//人员加入
                    {
                        ret = DataSource.RunProc("CRM_IndividualJoin", tmpList);
                    }
                    else if (styleCata.Equals("C"))//撤销入会
                    {
                        ret = DataSource.RunProc("CRM_CancelJoin", tmpList);
                    }
                    else if (styleCata.Equals("D"))//计入积分
                    {
                        ret = DataSource.RunProc("CRM_AddIntegral", tmpList);
                    }
                    else if (styleCata.Equals("E"))//撤销计分
                    {
                        ret = DataSource.RunProc("CRM_CancelIntegral", tmpList);
                    }
                    else if (styleCata.Equals("F"))//提现
                    {
                        ret = DataSource.RunProc("CRM_AddCash", tmpList);
                    }
                    else if (styleCata.Equals("H"))//清算返佣
                    {
                        ret = DataSource.RunProc("CRM_Liquidate", tmpList);
                    }
                    else if (styleCata.Equals("I"))//取消清算返佣
                    {
                        ret = DataSource.RunProc("CRM_CancelLiquidate", tmpList);
                    }
                    // Only a negative code is treated as failure here, while the direct-update
                    // branch above also rejects zero.
                    if (ret.Code < 0)
                    {
                        throw new Exception(ret.Summary);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

		/// 将对象状态信息保存到数据表中
		/// 在保存的时候对EndDate进行了判断，默认设为 DateTime.MinValue 对数据库会造成异常
		/*避免了该对象被多次执行时会报错*/
		public void save()
        {

            // Any unset EndDate is replaced with 1900-01-01 before either the update or the
            // insert.
            if (info.EndDate == DateTime.MinValue)
            {
                info.EndDate = PublicFuction.CStrToDate("1900-1-1");
            }

            // Persistent records are updated through the factory; new ones are inserted by
            // SR_Mainprogress_StartFlow.
            if (IsPersistent)
            {
                Runtime.GetFactory().Update(info);
            }
            else
            {
                ParameterList paramList = new ParameterList();

                // Added first and without a value, because after RunProc its value is read back by
                // index 0 as the new ProgressID.
                paramList.addParameter("@ProgressID", SqlDbType.BigInt, 8);
                paramList.addParameter("@FlowID", SqlDbType.BigInt, 8,Info.FlowID);
                paramList.addParameter("@BusinessID", SqlDbType.BigInt, 8,Info.BusinessID);
                paramList.addParameter("@Title", SqlDbType.NVarChar, 200,Info.Title);
                paramList.addParameter("@Writer", SqlDbType.BigInt, 8,Info.Writer);
                paramList.addParameter("@PassDays", SqlDbType.BigInt, 8,Info.PassDays);
                paramList.addParameter("@ProgressStatus", SqlDbType.BigInt, 8,Info.ProgressStatus);
                paramList.addParameter("@CurrentStep", SqlDbType.BigInt, 8,Info.CurrentStep);
                paramList.addParameter("@BeginDate", SqlDbType.DateTime, 8,Info.BeginDate);
                paramList.addParameter("@EndDate", SqlDbType.DateTime, 8,Info.EndDate);

                ReturnCode ret = DataSource.RunProc("SR_Mainprogress_StartFlow", paramList);
                // Only ProgressID is filled from the procedure. info.ID is not touched here, so
                // IsPersistent reads the same as before this call.
                info.ProgressID = PublicFuction.CNullToInt64(paramList.getParameter(0).Value);
            }
		}

        /// <summary>
        /// 绑定该流程下的所有角色人
        /// </summary>
        /// <param name="ProgressID">主流程</param>
        /// <param name="StepID">子步骤</param>
        /// <returns></returns>
        public DataTable BindUsers(long ProgressID, long StepID)
        {
            // Returns every assignment row for the progress and step, or an empty table when there
            // are none.
            string sql = "Select * From WF_ProgressUser with(nolock) Where  ProgressID=" + ProgressID + " and StepID=" + StepID + " ";
            DataTable td = new DataTable();
            BelleRia.DataSource.Query(sql, null, td);
            return td;
        }
        /// <summary>
        /// Collects the UserID column of the same assignment rows into a list, which stays empty
        /// when no row matches.
        /// </summary>
        public System.Collections.Generic.List<long> BindUsersID(long ProgressID, long StepID)
        {
            System.Collections.Generic.List<long> ret = new System.Collections.Generic.List<long>();
            string sql = "Select * From WF_ProgressUser with(nolock) Where  ProgressID=" + ProgressID + " and StepID=" + StepID + " ";
            DataTable td = new DataTable();
            BelleRia.DataSource.Query(sql, null, td);
            if (td.Rows.Count > 0)
            {
                foreach (DataRow dr in td.Rows)
                {
                    ret.Add(PublicFuction.CNullToInt64(dr["UserID"]));
                }
            }
            return ret;
        }
        /// <summary>
        /// Membership check for one user on one step. Any query failure is reported as false, the
        /// same as not found.
        /// </summary>
        public bool BindUsers(long ProgressID, long StepID,long UserID)
        {
            try
            {
                string sql = "Select * From WF_ProgressUser with(nolock) Where  ProgressID=" + ProgressID + " and StepID=" + StepID + " And UserID=" + UserID+" ";
                DataTable td = new DataTable();
                BelleRia.DataSource.Query(sql, null, td);
                if (td != null && td.Rows.Count > 0)
                {
                    return true;
                }
                
                return false;
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Two persistent instances are equal when their info.ID values match. Otherwise only the
		/// same reference counts as equal, and any non-Progress object is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
            if (obj is Progress)
			{
                Progress p = obj as Progress;
				if (p.IsPersistent && IsPersistent)
				{
					return base.Equals(obj) || this.Info.ID == p.Info.ID;
				}
				else
				{
					return base.Equals(obj);
				}
			}
			else return false;
		}

		/// <summary>
		/// Returns the object's default reference hash, not one based on info.ID.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

        /// <summary>
        /// Turns each row into a dictionary keyed by column name. DataTable keeps column names
        /// unique, so Add does not hit a duplicate key.
        /// </summary>
        public System.Collections.ArrayList DataArrayList(DataTable td)
        {
            System.Collections.ArrayList ObjectList = new System.Collections.ArrayList();
            foreach (DataRow dr in td.Rows)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                foreach (DataColumn col in td.Columns)
                {
                    dic.Add(col.ColumnName,dr[col.ColumnName]);
                }
                ObjectList.Add(dic);
            }
            return ObjectList;
        }
	}
}
