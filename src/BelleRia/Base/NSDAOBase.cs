/*
 * NSDAOBase gives table-bound read and delete helpers built on DataSource, with the target table
 * held in TableName; SystemFeedback, for one, sets it in its constructor. Query<T> and
 * QueryByCondition<T> map rows onto NSEntityBase subclasses. Delete by id first calls the virtual
 * BeforeDeleteVerify and deletes only when it returns code 100, which the base version always
 * does. Delete by condition runs straight away, without that check.
 */
using System;
using System.Linq;
using System.Data;

namespace BelleRia.Base
{
    /// <summary>
    /// 数据库访问类的基类
    /// </summary>
    public partial class NSDAOBase
    {
        /// <summary>
        /// The table name is written into the SQL text, not passed as a parameter, so it must be
        /// set before any query or delete method runs.
        /// </summary>
        private String _tableName;
        /// <summary>
        /// 表名称
        /// </summary>
        public String TableName
        {
            get { return this._tableName; }
            set { this._tableName = value; }
        }

        /// <summary>
        /// 按ID查询单个实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual T Query<T>(long id) where T : NSEntityBase, new()
        {
            // When no row matches, the new T is returned with its default values; the result is
            // never null.
            T returnEntity = new T();
            string sql = string.Format("select * from {0} where ID=@ID", this._tableName);

            ParameterList parema = new ParameterList();
            parema.addParameter("@ID", SqlDbType.BigInt, 0, id);

            DataTable queryData = new DataTable();
            DataSource.Query(sql, parema, queryData);
            if (queryData.Rows.Count > 0)
            {
                // Only the first row is mapped, though the ID filter should match at most one.
                returnEntity.FillPropertyValueAuto(queryData.Rows[0], returnEntity);
            }
            return returnEntity;
        }

        /// <summary>
        /// 按条件查询返回列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <returns></returns>
        public virtual NSList<T> QueryByCondition<T>(string condition) where T : NSEntityBase, new()
        {
            // Passes an empty orderBy, so no Order By clause is added.
            return QueryByCondition<T>(condition, "");
        }

        /// <summary>
        /// 按条件和排序查询返回列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="condition"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public virtual NSList<T> QueryByCondition<T>(string condition, string orderBy) where T : NSEntityBase, new()
        {
            NSList<T> queryList = null;
            // " Order By " is added only when orderBy is not empty; for example "ID DESC" gives
            // "select * from T as a where 1=1 AND x=1  Order By ID DESC".
            if (!string.IsNullOrEmpty(orderBy))
            {
                orderBy = " Order By " + orderBy;
            }
            // condition is inserted as is after "where 1=1", so it must start with a connective
            // such as AND and may use alias a.
            string sql = string.Format("select * from {0} as a where 1=1 {1} {2}", this._tableName, condition, orderBy);

            DataTable queryData = new DataTable();
            DataSource.Query(sql, null, queryData);
            queryList = new NSList<T>(queryData);
            return queryList;
        }






        /// <summary>
        /// 删除前验证
        /// </summary>
        /// <param name="id"></param>
        /// <param name="opUserID"></param>
        /// <returns></returns>
        public virtual ReturnCode BeforeDeleteVerify(long id, long opUserID)
        {
            ReturnCode returnCode = new ReturnCode();
            // Code 100 is the value Delete treats as permission to proceed; an override returns
            // any other code to stop the delete.
            returnCode.Code = 100;
            return returnCode;
        }

        /// <summary>
        /// 按ID删除
        /// </summary>
        /// <param name="id"></param>
        /// <param name="opUserID"></param>
        /// <returns></returns>
        public virtual ReturnCode Delete(long id, long opUserID)
        {
            ReturnCode returnCode = BeforeDeleteVerify(id, opUserID);
            // Any code other than 100 is returned unchanged, and no delete is run.
            if (returnCode.Code != 100) return returnCode;

            string sql = string.Format("delete  {0} where ID=@ID", this._tableName);

            ParameterList parema = new ParameterList();
            parema.addParameter("@ID", SqlDbType.BigInt, 0, id);

            returnCode = DataSource.Execute(sql, parema);

            return returnCode;
        }

        /// <summary>
        /// 按条件删除
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="opUserID"></param>
        /// <returns></returns>
        public virtual ReturnCode Delete(string condition, long opUserID)
        {
            ReturnCode returnCode = new ReturnCode();

            // condition becomes part of the format string itself, so a brace inside it is read by
            // string.Format as a placeholder or throws FormatException. BeforeDeleteVerify is not
            // called on this path.
            string sql = string.Format("delete  {0} where 1=1 " + condition, this._tableName);
            returnCode = DataSource.Execute(sql, null);

            return returnCode;
        }
    }
}
