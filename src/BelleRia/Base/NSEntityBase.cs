/*
 * Gives entities an ID, a remark and creator and updater audit fields, and maps a DataRow onto any
 * derived entity by matching column names to property names. FillPropertyValueAuto takes the
 * property list and typed setter delegates from NSEntityCacheHelper. It then converts each
 * matching column with the PublicFuction helpers according to the property's type.
 */
using BelleRia.Base;
using System;
using System.Collections.Generic;
using System.Data;

namespace BelleRia.Base
{
    /// <summary>
    /// 实体类基类
    /// 单据用到审核状态
    /// 常用字段定义在此，也可自行定义
    /// </summary>
    public class NSEntityBase
    {
        /// <summary>
        /// 编号
        /// </summary>
        private long _id;
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _Remark;
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }

        private long _CreateUserID;
        public long CreateUserID
        {
            get { return _CreateUserID; }
            set { _CreateUserID = value; }
        }
        private string _CreateUserName;
        public string CreateUserName
        {
            get { return _CreateUserName; }
            set { _CreateUserName = value; }
        }

        private long _UpdateUserID;
        public long UpdateUserID
        {
            get { return _UpdateUserID; }
            set { _UpdateUserID = value; }
        }
        private string _UpdateUserName;
        public string UpdateUserName
        {
            get { return _UpdateUserName; }
            set { _UpdateUserName = value; }
        }

        private DateTime _UpdateDateTime;
        public DateTime UpdateDateTime
        {
            get { return _UpdateDateTime; }
            set { _UpdateDateTime = value; }
        }

        private DateTime _CreateDateTime;
        public DateTime CreateDateTime
        {
            get { return _CreateDateTime; }
            set { _CreateDateTime = value; }
        }

        /// <summary>
        /// 根据DataRow 自动匹配实体属性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <param name="t"></param>
        public virtual void FillPropertyValueAuto<T>(DataRow dr, T t) where T : NSEntityBase,new ()
        {
            // Setters come from the cache as typed delegates. Each cast below must name the
            // property's exact type, or the call throws an InvalidCastException.
            NSEntityClassInfo classInfo = NSEntityCacheHelper.Get<T>(t);
            foreach (KeyValuePair<string, NSEntityPropertyInfo> item in classInfo.PropertyList)
            {
                // A property with no same-named column is left untouched, so values already on t
                // survive. Property types not handled below, such as float or nullable types, are
                // skipped even when the column exists.
                if (dr.Table.Columns.Contains(item.Key))
                {
                    if (item.Value.PropertyType == typeof(string))
                    {
                        ((DelegateOfSetMethod<T, string>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToStr(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType == typeof(int))
                    {
                        ((DelegateOfSetMethod<T, int>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToInt(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType == typeof(long))
                    {
                        ((DelegateOfSetMethod<T, long>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToInt64(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType == typeof(bool))
                    {
                        // The text "true" or "false", in any letter case, is checked first.
                        // Otherwise the number decides: 0 means false and anything else true. So
                        // "False" gives false, "1" gives true and "0" gives false.
                        int i = PublicFuction.CNullToInt(dr[item.Key]);
                        string val = PublicFuction.CNullToStr(dr[item.Key]);
                        bool m = true;
                        if (val.ToLower().Equals("false"))
                        {
                            m = false;
                        }
                        else if (val.ToLower().Equals("true"))
                        {
                            m = true;
                        }
                        else if (i == 0)
                        {
                            m = false;
                        }
                        else
                        {
                            m = true;
                        }
                        ((DelegateOfSetMethod<T, bool>)item.Value.TheSetMethodDelegate)(t,m);
                    }
                    else if (item.Value.PropertyType == typeof(DateTime))
                    {
                        ((DelegateOfSetMethod<T, DateTime>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToDate(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType == typeof(double))
                    {
                        double value;
                        // A failed parse leaves value at 0, so an empty or non-numeric column sets
                        // 0.0 instead of throwing; parsing follows the current culture.
                        double.TryParse(PublicFuction.CNullToStr(dr[item.Key]),out value);
                        ((DelegateOfSetMethod<T, double>)item.Value.TheSetMethodDelegate)(t, value);
                    }
                    else if (item.Value.PropertyType == typeof(decimal))
                    {
                        ((DelegateOfSetMethod<T, decimal>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToDec(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType == typeof(char))
                    {
                        char value;
                        // char.TryParse succeeds only for a one-character string, so "" or "AB"
                        // sets '\0'.
                        char.TryParse(PublicFuction.CNullToStr(dr[item.Key]), out value);
                        ((DelegateOfSetMethod<T, char>)item.Value.TheSetMethodDelegate)(t, value);
                    }
                    else if (item.Value.PropertyType == typeof(Byte))
                    {
                        ((DelegateOfSetMethod<T, byte>)item.Value.TheSetMethodDelegate)(t, PublicFuction.CNullToByte(dr[item.Key]));
                    }
                    else if (item.Value.PropertyType.IsEnum)
                    {
                        // A DBNull column is skipped, leaving the enum's current value. Enum.Parse
                        // accepts a member name or a number such as "2", and throws on an unknown
                        // name.
                        if (dr[item.Key] != System.DBNull.Value)
                        {
                            object obj = Enum.Parse(item.Value.PropertyType, dr[item.Key].ToString());
                            // Enums are set by reflection on the runtime type, since no typed
                            // delegate is used for them.
                            t.GetType().GetProperty(item.Key).SetValue(t, obj, null);
                        }
                    }
                }
            }
        }

    }
}
