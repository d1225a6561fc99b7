/*
 * Exposes the System_MeetingRoom table through the shared BusinessBase insert, update, delete and
 * query operations. findAll adds a readable status name by joining the parameter value table. add
 * works out the next room id before it stages its parameters. Each write method stages values and
 * conditions on the inherited Parameters and then calls submit with the matching OperatorType.
 */
using System;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemMeetingRoom : BusinessBase
    {
        public SystemMeetingRoom()
            : base("System_MeetingRoom")
        { 
        }
        /// <summary>
        /// 获取全部数据
        /// </summary>
        /// <returns>数据记录数</returns>
        public override int findAll()
        {
            // The LEFT JOIN keeps rooms whose RoomStatus has no matching parameter row, and
            // RoomStatusName is null for those rooms.
            String sql = @"SELECT A.* ,B.ParamValueName AS RoomStatusName  FROM System_MeetingRoom A
 LEFT JOIN System_ParamValue B ON A.RoomStatus = B.ParamValue AND B.ParamTypeID = 12";
            return submit(sql, OperatorType.QUERY);
        }

        /// <summary>
        /// 取最大ID
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            // ISNULL turns an empty table into 0, so the first room added gets id 1.
            string sql = " SELECT ISNULL(MAX(roomId),0) AS MaxID FROM " + this.TableName;
            DataTable tb = new DataTable();
            DataSource.Query(sql, null, tb);
            if (tb != null && tb.Rows.Count > 0)
            {
                return Convert.ToInt64(tb.Rows[0].ItemArray[0]);
            }
            else
            {
                // Used only when the query returns no row at all.
                return base.getMaxBusinessId();
            }
        }

        public int add(String roomName, String roomStatus, String roomEquipment, String summary)
        {
            // For example, if the highest roomId is 7, the new room gets 8.
            Int64 businessId = this.getMaxBusinessId() + 1;
            Parameters.addParameter("@RoomName", roomName); //roomName
            Parameters.addParameter("@RoomStatus", roomStatus); //roomStatus
            // Null optional values are not added as parameters at all, while an empty string is
            // still added.
            if (roomEquipment != null) Parameters.addParameter("@RoomEquipment", roomEquipment); //roomEquipment
            if (summary != null) Parameters.addParameter("@Summary", summary); //summary
            Parameters.addParameter("@RoomId", Convert.ToString(businessId));
            return submit(OperatorType.INSERT);
        }

        public int delete(Int64 Id)
        {
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
           return this.submit(OperatorType.DELETE);
        }

        public int update(String roomName, String roomStatus, String roomEquipment, String summary, Int64 Id)
        {

            // Null arguments are skipped, so only the fields the caller supplies are staged for
            // the update.
            if (roomName != null) Parameters.addParameter("@RoomName", roomName); //roomName
            if (roomStatus != null) Parameters.addParameter("@RoomStatus", roomStatus); //roomStatus
            if (roomEquipment != null) Parameters.addParameter("@RoomEquipment", roomEquipment); //roomEquipment
            if (summary != null) Parameters.addParameter("@Summary", summary); //summary
            // The Id is a number turned into text, so the appended condition holds only digits and
            // an optional sign.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.UPDATE);
        }
    }
}
