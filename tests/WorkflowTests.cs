using System;
using System.Data;
using System.IO;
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
    }
}
