/*
 * Integration tests that drive the workflow engine and the BPM helpers against live databases,
 * seeding rows with raw SQL and then checking the tables the code under test writes. Sql and Val
 * run statements on the main database and stop the test unless the result code is 100. Step and
 * Act build and save the flow steps and actions that the service order test walks through. Task
 * seeds one BPM task with three steps in the BPM database and returns its ids, and every BPM test
 * starts from a fresh call to it.
 */
using System;
using System.Data;
using System.IO;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.BPMWorkFlow;
using BelleRia.Business.Workflow;
using BelleRia.Entities.Workflow;
using Xunit;
using WfAction = BelleRia.Business.Workflow.Action;

namespace BelleRia.Tests
{
    public class WorkflowTests
    {
        /// <summary>
        /// Fills a new table from the main database; asserting code 100 stops the test at a failing
        /// seed instead of letting later asserts fail on missing rows.
        /// </summary>
        static DataTable Sql(string sql)
        {
            DataTable dt = new DataTable();
            Assert.Equal(100, DataSource.Query(sql, null, dt).Code);
            return dt;
        }

        /// <summary>
        /// Reads the first cell of the first row as text; a query with no rows throws at Rows[0].
        /// </summary>
        static string Val(string sql) { return Sql(sql).Rows[0][0].ToString(); }

        /// <summary>
        /// The step is saved before the StepUser row so that Info.StepID exists; a user of 0 or
        /// less leaves the step unassigned, as for the Begin step below.
        /// </summary>
        static FlowStep Step(long flowId, StepFlagType flag, long user)
        {
            FlowStep s = new FlowStep(new EFlowStep { FlowID = flowId, StepName = flag.ToString(), StepFlag = (short)flag, WakeStatus = "11" });
            s.save();
            if (user > 0) new StepUser(flowId, s.Info.StepID, user).save();
            return s;
        }

        /// <summary>
        /// The flag character and business status are stored as given, e.g. '2' with "1" for the
        /// first move and '5' with jump 0 for the last one.
        /// </summary>
        static WfAction Act(FlowStep from, long jump, char flag, string status)
        {
            WfAction a = new WfAction(new EStepAction { FlowID = from.Info.FlowID, StepID = from.Info.StepID, JumpStep = jump, ActionFlag = flag, BusinessStatus = status });
            a.save();
            return a;
        }

        /// <summary>
        /// Only the presence of this callback in ActionContainer after a restart is tested; its
        /// body is never needed.
        /// </summary>
        static void Done(object businessId) { }

        // 报修单：受理 -> 派工 -> 完成，派工后撤回一次
        [Fact]
        public void J48_J49_service_order_flow_with_undo_reminder_and_sms()
        {
            TestSite.Request(9401).Session["UserName"] = "受理员";
            // Seeds the assignee's mobile number so the SMS count can be matched by Destination,
            // plus the style 94 to catalog W to SR_Services mapping that ties the flow to the
            // service row whose state the actions change.
            Sql("INSERT INTO System_Users (UserID, Account, MobilePhone, UserStatus) VALUES (9402, 'wf2', '13900009402', '1');"
                + " DELETE FROM MSG_CompanyInfo; INSERT INTO MSG_CompanyInfo (CheckFlag, SysPowerNum) VALUES (0, 10);"
                + " INSERT INTO System_Style (StyleID, StyleCatalog) VALUES (94, 'W'); INSERT INTO WF_CatalogURL (StyleCatalog, DBTableName, DBKey) VALUES ('W', 'SR_Services', 'ID');"
                + " INSERT INTO SR_Services (ServicesID, ServiceState) VALUES ('W001', 0)");
            // ID of the service row just inserted, later used as the progress BusinessID.
            string svc = Val("SELECT MAX(ID) FROM SR_Services");
            Flow flow = new Flow(new EFlow { FlowName = "报修", FlowCatalog = "W", StyleID = 94 });
            flow.save();
            // Begin has no user, Middle is assigned to 9402 and End to 9403.
            FlowStep s1 = Step(flow.Info.FlowID, StepFlagType.Begin, 0), s2 = Step(flow.Info.FlowID, StepFlagType.Middle, 9402), s3 = Step(flow.Info.FlowID, StepFlagType.End, 9403);
            // a1 and a2 move forward with statuses 1 and 2; a3 has no jump step, and finishing
            // with it is expected to leave ServiceState 7 and BusinessStatus 3.
            WfAction a1 = Act(s1, s2.Info.StepID, '2', "1"), a2 = Act(s2, s3.Info.StepID, '2', "2"), a3 = Act(s3, 0, '5', "3");
            // Reloading the flow by id checks that BeginStep is found from the stored step flags.
            Assert.Equal(s1.Info.StepID, new Flow(flow.Info.FlowID).BeginStep.Info.StepID);
            Assert.Equal(s1.Info.StepID, s2.BackSteps[0].Info.StepID);
            ActionContainer.getInstance().SetAction("报修完成", new BelleRia.Business.Workflow.CallBackAction(Done));
            // Clearing the container before OnApplicationStart makes the next assert prove the
            // callback is registered again by startup, not kept from the SetAction call.
            ActionContainer.setInstance(null);
            SysConfig.OnApplicationStart(AppDomain.CurrentDomain.BaseDirectory);      // a restart finds the callback again
            Assert.NotNull(ActionContainer.getInstance().GetAction("报修完成"));

            Progress p = new Progress(new EMainProgress { FlowID = flow.Info.FlowID, BusinessID = long.Parse(svc), Title = "漏水" });
            p.save();
            // Reloaded by id so that CurrActivitys is read from the stored progress.
            p = new Progress(p.Info.ProgressID);
            EInformation note = new EInformation { Advice = "同意", UserId = 9401 };
            Activity act = p.CurrActivitys[0];
            // After moving from Begin to Middle the test expects Hasten status, a WF time message
            // for 9402 keyed by the activity ID, one SMS to 9402's phone and ServiceState 2.
            Assert.True(p.doAction(act, a1.Info.ActionID, note));
            act.setMessage(a1);
            Assert.Equal(ProgressStatusType.Hasten, p.Status);
            Assert.Equal("9402", Val("SELECT UserID FROM System_TimeMessage WHERE TypeID='WF' AND WorkID=" + act.Info.ID));
            Assert.Equal("1", Val("SELECT COUNT(*) FROM Crm_MessageInfo WHERE Destination='13900009402'"));
            Assert.Equal("2", Val("SELECT ServiceState FROM SR_Services WHERE ID=" + svc));

            Assert.True(p.doAction(p.CurrActivitys[0], a2.Info.ActionID, note));
            // Undoing after a2 returns the current activity to s2 in Wait status, so a2 has to be
            // performed again from there.
            Assert.True(p.undoAction(p.CurrActivitys[0]));     // 撤回：派工重新等待办理
            act = p.CurrActivitys[0];
            Assert.Equal(s2.Info.StepID, act.Info.StepID);
            Assert.Equal(OperatorStatusType.Wait, act.Status);
            Assert.True(p.doAction(act, a2.Info.ActionID, note));
            Assert.True(p.doAction(p.CurrActivitys[0], a3.Info.ActionID, note));
            // Read from a fresh Progress so the finished status comes from the database.
            Assert.Equal(ProgressStatusType.Finish, new Progress(p.Info.ProgressID).Status);
            Assert.Equal("7|3", Val("SELECT CAST(ServiceState AS varchar) + '|' + BusinessStatus FROM SR_Services WHERE ID=" + svc));
            // Finishing also clears every open time message for 9402.
            Assert.Equal("0", Val("SELECT COUNT(*) FROM System_TimeMessage WHERE IsFinish=0 AND UserID=9402"));
        }

        [Fact]
        public void J50_approved_batch_recomputes_points_rejected_batch_does_not()
        {
            TestSite.Request(9401);
            // p1 already has status 1 with 20 points; p2 with 10 is in batch B1 and p3 with 7 in
            // batch B2; the plan starts with PrevPoints 3.
            Sql("INSERT INTO CRM_PointPlanSet (SalonID, PlanKind) VALUES (95, 0); INSERT INTO CRM_PointItemSet (PlanID) VALUES (1);"
                + " INSERT INTO CRM_Point (RowID, CustomerID, PointItemID, PointAmount, PointStatus) VALUES ('p1', 'c', 1, 20, 1), ('p2', 'c', 1, 10, 0), ('p3', 'c', 1, 7, 0);"
                + " INSERT INTO CRM_BatchCustomer (BatchNo, RowID) VALUES ('B1', 'p2'), ('B2', 'p3');"
                + " INSERT INTO CRM_PointPlan (CustomerID, PlanID, PrevPoints) VALUES ('c', 1, 3); INSERT INTO CRM_CustomerSalon (CustomerID, SalonID) VALUES ('c', 95)");
            // "1" is passed for B1 and "0" for B2; only the B1 call is expected to change totals.
            new BelleRia.Business.Workflow.Propeller.CallBackPack().AddIntegration("1", "B1");
            new BelleRia.Business.Workflow.Propeller.CallBackPack().AddIntegration("0", "B2");
            // Expected values: 30 is p1 20 plus p2 10, 33 adds PrevPoints 3, the salon sum is 30,
            // and p3's 7 counts in none of them.
            Assert.Equal(new[] { 30m, 33m, 30m }, new[] { Convert.ToDecimal(Val("SELECT CurrentPointsSum FROM CRM_PointPlan")),
                Convert.ToDecimal(Val("SELECT ValidPoints FROM CRM_PointPlan")), Convert.ToDecimal(Val("SELECT PointSum FROM CRM_CustomerSalon")) });
            Assert.Equal("0", Val("SELECT PointStatus FROM CRM_Point WHERE RowID='p3'"));
        }

        // BPM 任务：发起 -> 部门审批（已办） -> 财务复核（待办）；返回 TaskID 与三个 StepID
        static int[] Task()
        {
            TestSite.Request(9501);
            // One batch inserts the task, keeps its identity in @t, adds three steps of which only
            // the last is unfinished and has no handler, and routes each finished step to StepID +
            // 1, which for consecutive ids links first to second and second to third.
            Assert.Equal(100, BPMDataSource.Execute("INSERT INTO BPMInstTasks (ProcessName, State) VALUES (N'报销', 'Running') DECLARE @t int SET @t = SCOPE_IDENTITY()"
                + " INSERT INTO BPMInstProcSteps (TaskID, NodeName, OwnerAccount, HandlerAccount, FinishAt, Comments) VALUES (@t, N'发起', 'bpm1', 'bpm1', GETDATE(), ''),"
                + " (@t, N'部门审批', 'bpm2', 'bpm2', GETDATE(), N'同意原文意见'), (@t, N'财务复核', 'bpm3', NULL, NULL, NULL)"
                + " INSERT INTO BPMInstRouting (TaskID, FromStepID, ToStepID) SELECT @t, StepID, StepID + 1 FROM BPMInstProcSteps WHERE TaskID = @t AND FinishAt IS NOT NULL", null).Code);
            DataTable dt = new DataTable();
            // The highest TaskID is the one just inserted; ordering by StepID gives the result
            // array as TaskID, first, second and third step.
            BPMDataSource.Query("SELECT TaskID, StepID FROM BPMInstProcSteps WHERE TaskID = (SELECT MAX(TaskID) FROM BPMInstTasks) ORDER BY StepID", null, dt);
            return new[] { Convert.ToInt32(dt.Rows[0][0]), Convert.ToInt32(dt.Rows[0][1]), Convert.ToInt32(dt.Rows[1][1]), Convert.ToInt32(dt.Rows[2][1]) };
        }

        [Fact]
        public void J51_steps_todo_department_and_auto_audit()
        {
            int[] t = Task();
            // Gives bpm2 a user row in department 9501 so the history department lookup finds its
            // ancestor path.
            Sql("INSERT INTO System_Department (DepartmentID, AncestorName) VALUES ('9501', N'总部>财务部'); INSERT INTO System_Users (UserID, Account, DepartmentID) VALUES (9502, 'bpm2', 9501)");
            Assert.Equal("部门审批", BPMUtility.GetStepName(t[2]));
            // The open third step is expected as the last human step.
            Assert.Equal(t[3], Convert.ToInt32(BPMUtility.GetLastHumanStep(true, t[0]).Rows[0]["StepID"]));
            Assert.True(BPMUtility.IsNextStep(t[0], t[1], t[2]));
            // Only routed pairs count as next steps, so first to third is false.
            Assert.False(BPMUtility.IsNextStep(t[0], t[1], t[3]));
            Assert.Equal(t[0], Convert.ToInt32(BPMUtility.QueryTask("bpm3", "0", "Running", 1).Rows[0]["TaskID"]));
            Assert.Equal("处理中", BPMUtility.GetTaskStateName(BPMUtility.FindTask(t[0]).Rows[0]["State"].ToString()));
            Assert.Equal("总部>财务部", BPMUserDepartmentManager.GetHistoryDepartmentName("bpm2", "", t[2], 0, DateTime.Now));
            // Expected: the check passes when the earlier listed step's comment equals the advice,
            // fails on different advice, accepts empty advice for the special step name, and fails
            // when earlier steps are unfinished.
            Assert.True(GenNum.JudgeAutoAudit(t[0], "部门审批,财务复核", "财务复核", "同意原文意见"));
            Assert.False(GenNum.JudgeAutoAudit(t[0], "部门审批,财务复核", "财务复核", "请补充发票"));
            Assert.True(GenNum.JudgeAutoAuditSpecial(t[0], "部门审批,参与评审部门意见", "参与评审部门意见", ""));   // 参与评审可不写意见
            Assert.False(GenNum.JudgeAutoAudit(t[0], "会签,总经理审批", "总经理审批", "同意原文意见"));   // 前序步骤未办理
        }

        [Fact]
        public void J52_recede_to_the_previous_step_then_delete_the_task()
        {
            int[] t = Task();
            // The second step is already finished, so verifying a save on it returns -2.
            Assert.Equal(-2, BPMUtility.VerifySaveState(t[2].ToString()).Code);   // 已处理的步骤不能再保存
            Assert.Equal(t[2], Convert.ToInt32(BPMUtility.GetPickableSteps(BPMUtility.BPMDBConnectionString, t[0], "bpm2").Rows[0]["StepID"]));
            // After receding, bpm2 handles the second step again and bpm3 handles nothing.
            Assert.Equal(100, BPMUtility.RecedeToPrevStep(t[0]).Code);
            Assert.Equal(t[2], BPMUtility.IsMyHandlingTask(t[0], "bpm2"));
            Assert.Equal(0, BPMUtility.IsMyHandlingTask(t[0], "bpm3"));
            // Deleting keeps the task row and only changes its state, so FindTask still returns
            // it.
            Assert.Equal(100, BPMUtility.DeleteTask(t[0]).Code);
            Assert.Equal("已删除", BPMUtility.GetTaskStateName(BPMUtility.FindTask(t[0]).Rows[0]["State"].ToString()));
        }

        /// <summary>
        /// Appends each approved step's name and, on Approved, "&gt;" plus the last human step's
        /// node name to Log; returning "" matches the batch result the test expects.
        /// </summary>
        class ReimburseHandler : CustomBPMHandler
        {
            public string Log = "";
            public ReimburseHandler(int tid) : base(tid, true) { }
            public override string StepApproved(int stepid) { Log += GetStepName(stepid); return ""; }
            public override string Approved() { Log += ">" + GetLastHumanStep(FromBPM).Rows[0]["NodeName"]; return ""; }
        }

        [Fact]
        public void J53_custom_handler_reads_steps_and_finishes_the_task()
        {
            int[] t = Task();
            // StepID is set to the open third step before batch approval from the second.
            ReimburseHandler h = new ReimburseHandler(t[0]) { StepID = t[3] };
            Assert.Equal("", h.StepBtachApproved(true, t[2]));
            Assert.Equal("部门审批>财务复核", h.Log);
            // Updating with (2, 2, true) is expected to mark the task urgent and leave bpm3 with
            // no handling task.
            Assert.True(h.UpdateTaskAndStep(2, 2, true));
            Assert.Equal("加急", BPMUtility.GetTaskUrgentLevelName(Convert.ToInt32(BPMUtility.FindTask(t[0]).Rows[0]["UrgentLevel"])));
            Assert.Equal(0, BPMUtility.IsMyHandlingTask(t[0], "bpm3"));
        }

        [Fact]
        public void J54_bpm_database_pages_and_is_reached_by_name()
        {
            int[] t = Task();
            DataTable dt = new DataTable();
            int total;
            // Page 2 of size 2 over three ordered steps holds only the third, while total still
            // counts all 3.
            Assert.True(BPMDataSource.Query("SELECT StepID, NodeName FROM BPMInstProcSteps WHERE TaskID = " + t[0] + " ORDER BY StepID", "StepID", 2, 2, out dt, out total).Code >= 0);
            Assert.Equal(3, total);
            Assert.Equal("财务复核", dt.Rows[0]["NodeName"]);
            // Without ORDER BY the WHERE clause must survive paging, leaving the second and third
            // steps.
            Assert.True(BPMDataSource.Query("SELECT StepID, NodeName FROM BPMInstProcSteps WHERE TaskID = " + t[0] + " AND StepID > " + t[1], "StepID", 1, 10, out dt, out total).Code >= 0);
            Assert.Equal(2, total);   // 无 ORDER BY 时条件仍在
            // This prefix lets queries run on the main database name BPM tables, as FindTask does
            // below.
            Assert.Equal(" BPMDB..", BPMDBSetting.DBNameSql);
            BelleRia.Matrix.BPMDB.GetData(dt = new DataTable(), "SELECT COUNT(*) FROM BPMInstTasks WHERE TaskID = " + t[0]);
            Assert.Equal(1, Convert.ToInt32(dt.Rows[0][0]));
            Assert.Single(BPMUtility.FindTask(t[0]).Rows);   // BPMDB..BPMInstTasks from the main database; without the prefix the name is not there
            Assert.Equal(-110, DataSource.Query("SELECT COUNT(*) FROM BPMInstTasks", null, new DataTable()).Code);
        }
    }
}
