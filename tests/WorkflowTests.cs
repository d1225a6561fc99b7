using System;
using System.Data;
using System.IO;
using System.Linq;
using BelleRia.Ado;
using BelleRia.Base;
using BelleRia.BPMWorkFlow;
using BelleRia.Business.Workflow;
using BelleRia.Business.Workflow.Propeller;
using BelleRia.Entities.Workflow;
using Xunit;

namespace BelleRia.Tests
{
    public class WorkflowTests
    {
        static DataTable Sql(string sql)
        {
            DataTable dt = new DataTable();
            Assert.Equal(100, DataSource.Query(sql, null, dt).Code);
            return dt;
        }

        static FlowStep Step(long flowId, string name, StepFlagType flag, string wake, long user)
        {
            FlowStep s = new FlowStep();
            s.Info.FlowID = flowId; s.Info.StepName = name; s.Info.StepFlag = (short)flag; s.Info.WakeStatus = wake;
            s.save();
            if (user > 0) new StepUser(flowId, s.Info.StepID, user).save();
            return s;
        }

        static BelleRia.Business.Workflow.Action Act(FlowStep from, long jump, char flag, string status)
        {
            BelleRia.Business.Workflow.Action a = new BelleRia.Business.Workflow.Action(from.Info.FlowID, from.Info.StepID, 0, jump);
            a.Info.JumpStep = jump; a.Info.ActionFlag = flag; a.Info.ActionName = "提交"; a.Info.BusinessStatus = status;
            a.save();
            return a;
        }

        // 报修单走三步流程：受理 -> 派工 -> 完成
        [Fact]
        public void J48_J49_service_order_flow_runs_to_the_end_with_undo_reminders_and_sms()
        {
            var ctx = TestSite.Request(9401);
            ctx.Session["UserName"] = "受理员";
            Sql("INSERT INTO System_Users (UserID, Account, UserName, MobilePhone, UserStatus) VALUES (9402, 'wf2', N'派工员', '13900009402', '1'), (9403, 'wf3', N'维修员', '13900009403', '1');"
                + " DELETE FROM MSG_CompanyInfo; INSERT INTO MSG_CompanyInfo (CheckFlag, PowerCode, PowerNum, SysPowerNum) VALUES (0, '', 10, 10);"
                + " INSERT INTO System_Style (StyleID, StyleName, StyleCatalog) VALUES (94, N'报修', 'W');"
                + " INSERT INTO WF_CatalogURL (StyleCatalog, DBTableName, DBKey) VALUES ('W', 'SR_Services', 'ID');"
                + " INSERT INTO SR_Services (ServicesID, NWCode, ServiceState, Content) VALUES ('W001', '1000', 0, N'水管漏水')");
            long serviceId = Convert.ToInt64(Sql("SELECT MAX(ID) FROM SR_Services").Rows[0][0]);

            Flow flow = new Flow(new EFlow { FlowName = "报修流程", FlowCatalog = "W", StyleID = 94 });
            flow.save();
            FlowStep s1 = Step(flow.Info.FlowID, "受理", StepFlagType.Begin, "11", 0);
            FlowStep s2 = Step(flow.Info.FlowID, "派工", StepFlagType.Middle, "11", 9402);
            FlowStep s3 = Step(flow.Info.FlowID, "完成", StepFlagType.End, "00", 9403);
            var a1 = Act(s1, s2.Info.StepID, '2', "1");
            var a2 = Act(s2, s3.Info.StepID, '2', "2");
            var a3 = Act(s3, 0, '5', "3");
            flow = new Flow(flow.Info.FlowID);
            Assert.True(flow.BeginStep.IsBegin);
            Assert.Equal(s3.Info.StepID, flow.EndStep[0].Info.StepID);
            Assert.Equal(s2.Info.StepID, s1.AftSteps[0].Info.StepID);
            Assert.Equal(s1.Info.StepID, s2.BackSteps[0].Info.StepID);
            Assert.Equal(9402, s2.Users[0].Info.UserID);

            Progress p = new Progress(new EMainProgress { FlowID = flow.Info.FlowID, BusinessID = serviceId, Title = "水管漏水", Writer = 9401 });
            p.save();
            p = new Progress(p.Info.ProgressID);
            Assert.True(p.IsBegin);
            EInformation note = new EInformation { Advice = "同意", UserId = 9401 };
            Activity act = p.CurrActivitys[0];
            Assert.True(p.doAction(act, a1.Info.ActionID, note));
            act.setMessage(a1);
            Assert.Equal(ProgressStatusType.Hasten, p.Status);
            Assert.Equal("9402", Sql("SELECT UserID FROM System_TimeMessage WHERE TypeID='WF' AND WorkID=" + act.Info.ID).Rows[0][0].ToString());
            Assert.Single(Sql("SELECT 1 FROM Crm_MessageInfo WHERE Destination='13900009402'").Rows);
            Assert.Equal("2", Sql("SELECT ServiceState FROM SR_Services WHERE ID=" + serviceId).Rows[0][0].ToString());

            act = p.CurrActivitys[0];
            Assert.Equal(s2.Info.StepID, act.Info.StepID);
            Assert.True(p.doAction(act, a2.Info.ActionID, note));
            Activity last = p.CurrActivitys[0];
            Assert.Equal(s3.Info.StepID, last.Info.StepID);
            Assert.True(p.undoAction(last));                  // 撤回：派工重新等待办理
            act = p.CurrActivitys[0];
            Assert.Equal(s2.Info.StepID, act.Info.StepID);
            Assert.Equal(OperatorStatusType.Wait, act.Status);

            Assert.True(p.doAction(act, a2.Info.ActionID, note));
            Assert.True(p.doAction(p.CurrActivitys[0], a3.Info.ActionID, note));
            p = new Progress(p.Info.ProgressID);
            Assert.True(p.IsEnd);
            Assert.Equal(ProgressStatusType.Finish, p.Status);
            DataRow svc = Sql("SELECT ServiceState, BusinessStatus FROM SR_Services WHERE ID=" + serviceId).Rows[0];
            Assert.Equal("7", svc[0].ToString());
            Assert.Equal("3", svc[1].ToString());
            Assert.Equal("0", Sql("SELECT COUNT(*) FROM System_TimeMessage WHERE IsFinish=0 AND UserID=9402").Rows[0][0].ToString()); // 完成时提醒已办结
        }

        [Fact]
        public void J50_approved_points_batch_recomputes_the_totals_and_a_rejected_one_does_not()
        {
            TestSite.Request(9401);
            Sql("INSERT INTO CRM_PointPlanSet (SalonID, PlanKind) VALUES (95, 0); INSERT INTO CRM_PointItemSet (PlanID) SELECT MAX(ID) FROM CRM_PointPlanSet;"
                + " INSERT INTO CRM_Point (RowID, CustomerID, PointItemID, PointAmount, PointStatus) SELECT 'p1', 'c95', MAX(ID), 20, 1 FROM CRM_PointItemSet"
                + " UNION ALL SELECT 'p2', 'c95', MAX(ID), 10, 0 FROM CRM_PointItemSet UNION ALL SELECT 'p3', 'c95', MAX(ID), 5, 0 FROM CRM_PointItemSet UNION ALL SELECT 'p4', 'c95', MAX(ID), 7, 0 FROM CRM_PointItemSet;"
                + " INSERT INTO CRM_BatchCustomer (BatchNo, RowID) VALUES ('B95', 'p2'), ('B95', 'p3'), ('B96', 'p4');"
                + " INSERT INTO CRM_PointPlan (CustomerID, PlanID, PrevPoints) SELECT 'c95', MAX(ID), 3 FROM CRM_PointPlanSet; INSERT INTO CRM_CustomerSalon (CustomerID, SalonID) VALUES ('c95', 95)");
            CallBackPack pack = new CallBackPack();
            pack.AddIntegration("1", "B95");
            pack.AddIntegration("0", "B96");
            DataRow plan = Sql("SELECT CurrentPointsSum, ValidPoints FROM CRM_PointPlan WHERE CustomerID='c95'").Rows[0];
            Assert.Equal(35m, Convert.ToDecimal(plan[0]));
            Assert.Equal(38m, Convert.ToDecimal(plan[1]));
            Assert.Equal(35m, Convert.ToDecimal(Sql("SELECT PointSum FROM CRM_CustomerSalon WHERE CustomerID='c95'").Rows[0][0]));
            Assert.Equal("1,1,1,0", string.Join(",", Sql("SELECT PointStatus FROM CRM_Point ORDER BY RowID").Rows.Cast<DataRow>().Select(r => r[0].ToString())));
        }

        // BPM 任务：发起 -> 部门审批（已办） -> 财务复核（待办）
        static int[] Task()
        {
            TestSite.Request(9501);
            BPMUtility.BPMDBConnectionString = TestDatabase.ConnectionString.Replace("Initial Catalog=BelleRia", "Initial Catalog=BPMDB");
            Assert.Equal(100, BPMDataSource.Execute("INSERT INTO BPMInstTasks (ProcessName, OwnerAccount, Description, State) VALUES (N'费用报销', 'bpm1', N'报销', 'Running');"
                + " DECLARE @t int SET @t = SCOPE_IDENTITY()"
                + " INSERT INTO BPMInstProcSteps (TaskID, ProcessName, NodeName, OwnerAccount, HandlerAccount, FinishAt, SelAction) VALUES (@t, N'费用报销', N'发起', 'bpm1', 'bpm1', GETDATE(), N'提交'),"
                + " (@t, N'费用报销', N'部门审批', 'bpm2', 'bpm2', GETDATE(), N'同意'), (@t, N'费用报销', N'财务复核', 'bpm3', NULL, NULL, NULL)"
                + " INSERT INTO BPMInstRouting (TaskID, FromStepID, ToStepID) SELECT @t, MIN(StepID), MIN(StepID) + 1 FROM BPMInstProcSteps WHERE TaskID = @t"
                + " UNION ALL SELECT @t, MIN(StepID) + 1, MIN(StepID) + 2 FROM BPMInstProcSteps WHERE TaskID = @t", null).Code);
            DataTable dt = new DataTable();
            BPMDataSource.Query("SELECT TaskID, StepID FROM BPMInstProcSteps WHERE TaskID = (SELECT MAX(TaskID) FROM BPMInstTasks) ORDER BY StepID", null, dt);
            return new[] { Convert.ToInt32(dt.Rows[0][0]), Convert.ToInt32(dt.Rows[0][1]), Convert.ToInt32(dt.Rows[1][1]), Convert.ToInt32(dt.Rows[2][1]) };
        }

        [Fact]
        public void J51_task_steps_todo_and_approvers_are_read_across_both_databases()
        {
            int[] t = Task();
            Sql("INSERT INTO System_Department (DepartmentID, DepartmentName, AncestorID, AncestorName) VALUES ('9501', N'财务部', '|1|9501|', N'总部>财务部');"
                + " INSERT INTO System_Users (UserID, Account, UserName, DepartmentID, UserStatus) VALUES (9502, 'bpm2', N'审批人', 9501, '1'), (9503, 'bpm3', N'复核人', 9501, '1');"
                + " INSERT INTO System_Roles (RoleID, RoleName, DepartmentID) VALUES (9501, N'财务经理', '9501'); INSERT INTO System_RoleUser (RoleID, UserID) VALUES (9501, 9503)");
            Assert.Equal("部门审批", BPMUtility.GetStepName(t[2]));
            Assert.Equal("审批人", BPMUtility.FindStep(t[2]).Rows[0]["HandlerUserName"]);
            Assert.Equal(t[3], Convert.ToInt32(BPMUtility.GetLastHumanStep(true, t[0]).Rows[0]["StepID"]));
            Assert.Equal(2, BPMUtility.GetLastStepAndLastHumanStep(false, t[0]).Rows.Count);
            Assert.True(BPMUtility.IsNextStep(t[0], t[1], t[2]));
            Assert.False(BPMUtility.IsNextStep(t[0], t[1], t[3]));
            Assert.Equal(t[3], BPMUtility.IsMyHandlingTask(t[0], "bpm3"));
            Assert.Single(BPMUtility.QueryTask("bpm3", "0", "Running", 10).Rows);
            Assert.Equal("处理中", BPMUtility.GetTaskStateName(BPMUtility.FindTask(t[0]).Rows[0]["State"].ToString()));
            Assert.Equal("复核人", BPMUtility.GetUserByDepartRole("9501", "财务经理").Rows[0]["UserName"]);
            Assert.Equal("总部>财务部", BPMUserDepartmentManager.GetHistoryDepartmentName("bpm2", "", t[2], 0, DateTime.Now));
        }

        [Fact]
        public void J52_recede_to_the_previous_step_then_delete_the_task()
        {
            int[] t = Task();
            Assert.Equal(-2, BPMUtility.VerifySaveState(t[2].ToString()).Code);   // 已处理的步骤不能再保存
            Assert.Equal(100, BPMUtility.VerifySaveState(t[3].ToString()).Code);
            Assert.Equal(t[2], Convert.ToInt32(BPMUtility.GetPickableSteps(BPMUtility.BPMDBConnectionString, t[0], "bpm2").Rows[0]["StepID"]));
            Assert.Equal(100, BPMUtility.RecedeToPrevStep(t[0]).Code);
            Assert.Equal(t[2], BPMUtility.IsMyHandlingTask(t[0], "bpm2"));
            Assert.Equal(0, BPMUtility.IsMyHandlingTask(t[0], "bpm3"));
            Assert.Equal(100, BPMUtility.DeleteTask(t[0]).Code);
            Assert.Equal("已删除", BPMUtility.GetTaskStateName(BPMUtility.FindTask(t[0]).Rows[0]["State"].ToString()));
            BPMUtility.RecordErrorLog(9501, t[0], "费用报销", "退回失败", "");
            Assert.Single(Sql("SELECT 1 FROM System_BPM_ErrorLog WHERE TaskID=" + t[0]).Rows);
        }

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
            ReimburseHandler h = new ReimburseHandler(t[0]) { StepID = t[3] };
            Assert.Equal("", h.StepBtachApproved(true, t[2]));
            Assert.Equal("部门审批>财务复核", h.Log);
            Assert.True(h.UpdateTaskAndStep(2, 2, true));
            Assert.Equal("加急", BPMUtility.GetTaskUrgentLevelName(Convert.ToInt32(BPMUtility.FindTask(t[0]).Rows[0]["UrgentLevel"])));
            Assert.Equal(0, BPMUtility.IsMyHandlingTask(t[0], "bpm3"));
        }

        [Fact]
        public void J54_bpm_database_pages_and_reaches_by_name()
        {
            int[] t = Task();
            DataTable dt;
            int total;
            Assert.True(BPMDataSource.Query("SELECT StepID, NodeName FROM BPMInstProcSteps WHERE TaskID = " + t[0] + " ORDER BY StepID", "StepID", 2, 2, out dt, out total).Code >= 0);
            Assert.Equal(3, total);
            Assert.Equal("财务复核", dt.Rows[0]["NodeName"]);
            Assert.Equal(" BPMDB..", BPMDBSetting.DBNameSql);
            new SystemParamValue().SetParamValue(100801, 3, Util.Encode(BPMUtility.BPMDBConnectionString));
            DataTable m = new DataTable();
            BelleRia.Matrix.BPMDB.GetData(m, "SELECT COUNT(*) FROM BPMInstTasks");
            Assert.True(Convert.ToInt32(m.Rows[0][0]) >= 1);
        }
    }
}
