/*
 * Caches system metadata in one static DataSet shared by every instance: user-table column
 * definitions, parameter types, parameter values, menus and resource kinds. Each constructor call
 * reruns all five queries into that DataSet, and the accessor methods then read the named tables.
 * A failed load reports code -111 through PublicFuction.PopMsg and marks the instance empty.
 */
namespace BelleRia.Base
{
	using System;
	using System.Collections;
	using System.Data;

	public class SysBuffer
	{
		/// <summary>
		/// Each value is the index of its table name in tableName and of its query in getBufferSql,
		/// so the three must stay in the same order.
		/// </summary>
		public enum BufferType : short
		{
			Structure			= 0,
			ParamterType		= 1,
			ParamterValue		= 2,
			Menu				= 3,
			Kind				= 4
		}

		private static string[] tableName = new string[]
		{
			"Structure",
			"ParamterType",		   
			"ParamterValue" ,
			"Menu",
			"Kind"
		};	     
		
		/// <summary>
		/// The first query lists every column of every user table with its type, size, scale and
		/// nullability, leaving out columns of type sysname and one named table; getStructures and
		/// getFieldNames read its result as Tables[0].
		/// </summary>
		private static string[] getBufferSql = new string[]
		{
			@"SELECT 
										    SysO.name AS tableName,
										    ISNULL(SysC.colorder,0) AS columnOrder,
										    SysC.name AS columnName,
										    SysT.name AS typeName,
										    ISNULL(SysT.xtype,0) AS columnType,
										    ISNULL(SysC.length,0) AS columnSize,
										    ISNULL(SysC.xscale,0) AS columnScale,
										    ISNULL(SysC.isnullable,0) AS columnIsnullable
										    FROM syscolumns SysC
										    INNER JOIN systypes SysT ON SysC.xtype=SysT.xtype
										    INNER JOIN sysobjects SysO ON SysC.id = SysO.id
										      AND SysO.xtype = 'U' 
										    WHERE SysT.name <> 'sysname' And SysO.name<>'HR_SalaryTotalTemp' 
										    ORDER BY SysO.id"
										    ,
           
				"SELECT id,paramTypeID,paramTypeName,paramInModel,paramTypeFlag,modifyFlag FROM System_ParamType with(nolock) ORDER BY paramTypeID ",

				"SELECT ID,paramTypeID,paramValueID,paramValueName,paramValue  FROM System_ParamValue with(nolock) ORDER BY paramTypeID,paramValueID",	
				
				"SELECT id,menuID,menuName,fatherMenuID,url,layer,isLeaf,iconIndex,orderID,hotKey FROM System_Menu with(nolock) ORDER BY menuID",

				"SELECT ID,KindId,KindName,PageURL,Layer,IsLeaf,Flag,Parent FROM WEB_ResourceKind with(nolock) ORDER BY KindId"
				
		
		};


		
		private	static DataSet	buffer		      = new DataSet();

		private bool isEmpty = false;
		public bool IsEmpty
		{
			get{ return isEmpty; }
		}
		private Database db = new Database();
		
		
		public SysBuffer()
		{
			load();
		}
		
		
		public bool load()
		{
			bool rc = false;

            try
            {
                for (int i = 0; i < getBufferSql.Length; i++)
                {
                    // Queries run in order, so if one throws, the tables filled before it stay in
                    // the shared buffer while this instance is marked empty.
                    db.Query(getBufferSql[i], null, tableName[i], buffer);
                }

                rc = true;
            }
            catch
            {
                PublicFuction.PopMsg(new ReturnCode() { Code = -111 });
                rc = false;
            }
		
			isEmpty = !rc;
			
			return rc;
		}


		public static string[] TableNames
		{
			get { return tableName; }
		}


		public System.Collections.Hashtable getStructures()
		{
			Hashtable list = new Hashtable(360);
			
			int    count     = buffer.Tables[0].Rows.Count;
			string fieldName = "";
			
			for( int i=0; i<count; i++ )
			{
				DataRow row = buffer.Tables[0].Rows[i];
										
				// Keys are lowercase "table.column"; when several rows give the same key, only the
				// first is kept.
				fieldName = string.Format("{0}.{1}",row["tableName"].ToString().ToLower(),row["columnName"].ToString().ToLower());
				if (list[fieldName] == null ) 
					list.Add(fieldName, new FieldInfo(row));
			}

			return list;
		}


		public object[] getFieldNames( string tableName )
		{
			ArrayList list = new ArrayList();

			int    count     = buffer.Tables[0].Rows.Count;

			for( int i=0; i<count; i++ )
			{
				DataRow row = buffer.Tables[0].Rows[i];

				// Table names compare case-insensitively; columns come back lowercase in row
				// order, and an unknown table gives an empty array.
				if( PublicFuction.CNullToStr(row["tableName"]).ToLower().Equals(tableName.ToLower()) )
					list.Add( PublicFuction.CNullToStr(row["columnName"]).ToLower() );
			}
			
			return list.ToArray();
		}
  

		public DataTable getBuffer( SysBuffer.BufferType type )
		{
			return buffer.Tables[tableName[(int)type]];
		}
	}
}
