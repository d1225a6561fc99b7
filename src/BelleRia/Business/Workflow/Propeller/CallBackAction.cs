/*
 * Defines an abstract callback with a single Execute(status) hook, and CallBackPack, which applies
 * an approval result to the points of a batch. AddIntegration looks up the CRM_Point row ids
 * linked to a batch number and builds one SQL script that sets each point's PointStatus. When the
 * status is "1", the script also recomputes the customer's plan and salon totals. The whole script
 * runs in one transaction.
 */
using System;

using BelleRia.Ado;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Business.Workflow.Propeller
{
    /// <summary>
    /// 积分流程回调类
    /// 补加回调接口
    /// </summary>
    [Serializable]
    public abstract class CallBackAction
    {
        /// <summary>
        /// Implementations receive the result status as text.
        /// </summary>
        public abstract void Execute(string Status);
    }

    [Serializable]
    public class CallBackPack
    {
        #region 修改积分状态
        public void AddIntegration(string Status, string BusinessID)
        {
            // An empty status does nothing; a null one throws on Length.
            if (Status.Length == 0) return;
            //Status 0= 执行不成功 or 拒绝  1=审批批准
            DataTable dt = new DataTable();
            ParameterList _list = new ParameterList();
            _list.addParameter("@BatchNo", SqlDbType.VarChar, 50, BusinessID);
            // Each RowID of CRM_BatchCustomer for the batch names one CRM_Point row to update.
            DataSource.Query("select RowID from CRM_BatchCustomer where BatchNo = @BatchNo", _list, dt);
            string PointsID = string.Empty;
            int i = 0;
            ParameterList updateList = new ParameterList();
            updateList.addParameter("@PointStatus", SqlDbType.VarChar, 50, Status);
            foreach (DataRow dr in dt.Rows)
            {
                 string CRMPointID=dr[0].ToString();//CRM积分ID
                 // Row ids are quoted into the script with single quotes doubled. The status
                 // travels as the @PointStatus parameter, which all statements share.
                 string rowParam = "'" + CRMPointID.Replace("'", "''") + "'";
                 PointsID = PointsID + "update CRM_Point set PointStatus = @PointStatus where RowID = " + rowParam + "\r\n";
                if (Status.Equals("1"))
                {
                   
                    // The T-SQL variables are declared once, before the first recalculation block,
                    // because a batch may declare each name only once.
                    if (i == 0)
                    {
                        PointsID = PointsID + "declare @CustomerID varchar(36)\r\ndeclare @PlanID bigint\r\ndeclare @SalonID bigint\r\ndeclare @PlanPointSum decimal(10,2)\r\ndeclare @SalonPointSum decimal(10,2)\r\ndeclare @AllPointSum decimal(10,2)\r\ndeclare @SalonLevel varchar(50)\r\n";
                        i++;
                    }
                    // For each point, sums of status-1 points are taken per plan, per salon
                    // (PlanKind 0 plans only) and overall. The results are written to
                    // CRM_PointPlan and CRM_CustomerSalon.
                    PointsID = PointsID + "--\r\nselect @CustomerID = a.CustomerID, @PlanID = b.PlanID, @SalonID = c.SalonID\r\nfrom CRM_Point a\r\nleft join CRM_PointItemSet b on a.PointItemID = b.ID\r\nleft join CRM_PointPlanSet c on b.PlanID = c.ID\r\nwhere a.RowID = " + rowParam + "\r\n--\r\nselect @PlanPointSum = isnull(sum(a.PointAmount),0)\r\nfrom CRM_Point a\r\nleft join CRM_PointItemSet b on a.PointItemID = b.ID\r\nwhere a.CustomerID = @CustomerID and b.PlanID = @PlanID and a.PointStatus = 1\r\n--\r\nselect @SalonPointSum = isnull(sum(a.PointAmount),0)\r\nfrom CRM_Point a\r\nleft join CRM_PointItemSet b on a.PointItemID = b.ID\r\nleft join CRM_PointPlanSet c on b.PlanID = c.ID\r\nwhere a.CustomerID = @CustomerID and c.SalonID = @SalonID and c.PlanKind = 0 and a.PointStatus = 1\r\n--\r\nselect @AllPointSum = isnull(sum(a.PointAmount),0)\r\nfrom CRM_Point a\r\nwhere a.CustomerID = @CustomerID and a.PointStatus = 1\r\n--\r\nupdate CRM_PointPlan set CurrentPointsSum = @PlanPointSum, ValidPoints = PrevPoints + @PlanPointSum - CurrentPrizePoints - NextPoints where CustomerID = @CustomerID and PlanID = @PlanID\r\n--\r\n--\r\nupdate CRM_CustomerSalon set PointSum = @SalonPointSum where CustomerID = @CustomerID and SalonID = @SalonID\r\n--\r\n";
                        
                    }
            }
            // With no matching rows, the script is just an empty begin and commit.
            string Sql = "begin transaction\r\n";
            Sql = Sql + PointsID;
            Sql = Sql + "commit transaction";
            ReturnCode rtn1 = DataSource.Execute(Sql, updateList);
            // A non-positive ReturnCode raises an exception carrying its Summary.
            if (rtn1.Code <= 0)
            {
                throw new Exception(rtn1.Summary);
            }
        }
        #endregion
    }
}
