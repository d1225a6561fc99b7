/*
 * Plain data holder for one row of a user-by-department query: each property only reads or writes
 * its own private field, with no checks or conversion.
 */
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{ 
	/// <summary>
	///系统用户按模块-部门查询的实体类.
	/// </summary>
public class SystemUsersQueryByDepartmentE:BelleRia.Base.NSEntityBase
{
		private string userName;
		/// <summary>
		/// UserID is a long while DepartmentID is text, so values mapped in must fit those types.
		/// </summary>
		private long userId;
		private string ancestorName;
		private string account;
		private string departmentId;
		private string departmentName;
		private string remark;
		private string sex;
		private string business;
		private string businessName;
	/// <summary>
		/// 姓名.
	/// </summary>
	public string UserName
	{
		get
		{
			return userName;
		}
		set
		{
			userName=value;
		}
	}
	/// <summary>
		/// 用户编码.
	/// </summary>
	public long UserID
	{
		get
		{
			return userId;
		}
		set
		{
			userId=value;
		}
	}
	public string AncestorName
	{
		get
		{
			return ancestorName;
		}
		set
		{
			ancestorName=value;
		}
	}
	public string Account
	{
		get
		{
			return account;
		}
		set
		{
			account=value;
		}
	}
	public string DepartmentID
	{
		get
		{
			return departmentId;
		}
		set
		{
			departmentId=value;
		}
	}
	public string DepartmentName
	{
		get
		{
			return departmentName;
		}
		set
		{
			departmentName=value;
		}
	}
	public string Remark
	{
		get
		{
			return remark;
		}
		set
		{
			remark=value;
		}
	}
	public string Sex
	{
		get
		{
			return sex;
		}
		set
		{
			sex=value;
		}
	}
	/// <summary>
		/// 0内勤 1外勤 2同时.
	/// </summary>
	public string Business
	{
		get
		{
			return business;
		}
		set
		{
			business=value;
		}
	}
	/// <summary>
	/// BusinessName is a separate text field; nothing here keeps it in step with the Business code.
	/// </summary>
	public string BusinessName
	{
		get
		{
			return businessName;
		}
		set
		{
			businessName=value;
		}
	}
}
}
