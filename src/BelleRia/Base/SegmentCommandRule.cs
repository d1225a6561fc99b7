/*
 * Splits one SQL command into one command per target database. A named parameter holding
 * comma-separated precinct_db pairs is grouped by database id. Each database gets its own copy of
 * the parameters, in which the segment parameter lists only that database's precincts. A database
 * id passed in the request as Sys_SegmentId is added as well. It reads the current HTTP request,
 * so it must run inside a web request.
 */
namespace BelleRia.Base
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using System.Linq;
    using BelleRia.Business.PrecinctSegment;

    public class SegmentCommandRule
    {
        private static SegmentCommandRule _segmentCommandRule;

        public static SegmentCommandRule Instance()
        {
            if (_segmentCommandRule == null)
            {
                _segmentCommandRule = new SegmentCommandRule();
            }
            return _segmentCommandRule;
        }

        /// <summary>
        /// Example: a segment parameter value "A_3,B_3,C_7" gives database ids 3 and 7, with the
        /// parameter set to "A,B" for 3 and "C" for 7. With no matching parameter and no
        /// Sys_SegmentId, the result is an empty list.
        /// </summary>
        public IList<SegmentCommand> CreateSegmentCommandList(string pCommandText, ParameterList pParaList, string pSegmentParaName = "")
        {
            string qsSegment = HttpContext.Current.Request.QueryString["Sys_SegmentId"];
            string fsSegment = HttpContext.Current.Request.Form["Sys_SegmentId"];
            string segment = string.Empty;
            //优先url
            if (!string.IsNullOrEmpty(qsSegment))
            {
                segment = qsSegment;
            }
            else
            {
                if (!string.IsNullOrEmpty(fsSegment))
                {
                    segment = fsSegment;
                }
            }

            IList<SegmentCommand> commandList = new List<SegmentCommand>();
            IList<PrecinctSegmentModel> precinctList = new List<PrecinctSegmentModel>();

            string currSegment = string.Empty;
            int SqlParmIndex=-1 ;
            //设定物业公司参数名以过滤
            for (int i = 0; i < pParaList.Parameters.Count; i++)
            {
                System.Data.SqlClient.SqlParameter SqlParm = (pParaList.Parameters[i] as System.Data.SqlClient.SqlParameter);

                if (SqlParm.ParameterName == pSegmentParaName)
                {
                    // Only the first parameter with the given name is used; its index is kept so
                    // that each copy can remove it.
                    currSegment = SqlParm.Value.ToString();
                    SqlParmIndex = i;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(currSegment))
            {
                string[] TempArr = currSegment.Split(',');

                foreach (string item in TempArr)
                {
                    PrecinctSegmentModel model = new PrecinctSegmentModel();
                    string[] tempdata = item.Split('_');
                    model.PrecinctId = tempdata[0];
                    // Each item must contain an underscore followed by a number; otherwise the
                    // indexing or long.Parse throws.
                    model.DbId = long.Parse(tempdata[1]);

                    precinctList.Add(model);
                }
            }

            //取出与指定物业公司对应的数据库数据源
            IList<long> dbList = precinctList.Select(t => t.DbId).Distinct().ToList();
            // Database ids keep their first-appearance order; a request segment not already
            // present is appended last and must parse as a long.
            if (!string.IsNullOrEmpty(segment))
            {
                long tempDb = long.Parse(segment);
                if (!dbList.Contains(tempDb))
                {
                    dbList.Add(tempDb);
                }
            }
            //按每个数据库取相应的记录
            foreach(long tempdbId in dbList)
            {
                // Each command works on its own copy, so replacing the segment parameter for one
                // database does not affect the others.
                ParameterList tempParaList = pParaList.Copy();
                IList<string> tempPreList = precinctList.Where(t => t.DbId == tempdbId).Select(t => t.PrecinctId).ToList();

                SegmentCommand command = new SegmentCommand();
                command.CommandText = pCommandText;
                if (!string.IsNullOrEmpty(currSegment))
                {
                    // The segment parameter is replaced by a VarChar of the same name, moved to
                    // the end of the list, that holds only this database's precincts; a database
                    // that came only from the request gets an empty string.
                    tempParaList.Parameters.RemoveAt(SqlParmIndex);
                    tempParaList.addParameter(pSegmentParaName, SqlDbType.VarChar, 0, string.Join(",", tempPreList));
                }
                command.ParameterList = tempParaList;
                command.DbId = tempdbId;

                commandList.Add(command);
            }

            return commandList;

        }

        public SegmentCommandRule()
        {

        }
    }
}
