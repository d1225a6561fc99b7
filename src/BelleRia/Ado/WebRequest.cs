/*
 * Data access for the WEB_Request table. The constructor hands the table name to BusinessBase, and
 * add fills the inherited Parameters collection with eight values, then submits them as an insert
 * with required logging.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using BelleRia.Base;
using BelleRia.Business;
namespace BelleRia.Ado
{
    /// <summary>
    /// 表 WEB_Request 数据操作模块
    /// </summary>
    public class WebRequest : BusinessBase
	{
		public WebRequest():base("WEB_Request")
		{
		
		}
			

		/// <summary>
		/// 插入一条记录。
		/// </summary>
		/// <returns>返回服务器端处理结果</returns>
		public int add(string Name			,string Company			,string Department			,string Phone			,string Email			,string Remark			,string Product			,string CreateIP			)
		{
			// The int that submit returns goes back to the caller unchanged.
			Parameters.addParameter( "@Name"						, Name						);
			Parameters.addParameter( "@Company"						, Company					);
			Parameters.addParameter( "@Department"					, Department				);
			Parameters.addParameter( "@Phone"						, Phone						);
			Parameters.addParameter( "@Email"						, Email						);
			Parameters.addParameter( "@Remark"						, Remark					);
			Parameters.addParameter( "@Product"						, Product					);
			Parameters.addParameter( "@CreateIP"					, CreateIP					);
			//调用数据库处理
			return submit(OperatorType.Inserted,LoggerType.Required);
		}
	}
}
