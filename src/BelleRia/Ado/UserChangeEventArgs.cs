/*
 * Event data describing a change to a user: the numeric user ID plus the account and department ID
 * before and after the change. Each value is a plain settable property over a private field, with
 * no checks, so unset strings stay null and UserID stays 0.
 */
using System;

namespace BelleRia.Ado
{
    /// <summary>
    /// Deriving from EventArgs lets it serve as the payload of a standard
    /// EventHandler&lt;UserChangeEventArgs&gt;.
    /// </summary>
    public class UserChangeEventArgs : EventArgs
    {
        ///<summary>
        ///原帐号
        ///</summary>
        private string _oldAccount;
        public string OldAccount
        {
            get { return _oldAccount; }
            set { _oldAccount = value; }
        }

        /// <summary>
        ///新帐号
        /// </summary>
        private string _newAccount;

        public string NewAccount
        {
            get { return _newAccount; }
            set { _newAccount = value; }
        }

        /// <summary>
        /// 用户原来所在的部门
        /// </summary>
        private string _oldDepartmentID;

        public string OldDepartmentID
        {
            get { return _oldDepartmentID; }
            set { _oldDepartmentID = value; }
        }

        /// <summary>
        /// 用户现在所在的部门
        /// </summary>
        private string _newDepartmentID;

        public string NewDepartmentID
        {
            get { return _newDepartmentID; }
            set { _newDepartmentID = value; }
        }

        /// <summary>
        /// 用户编号
        /// </summary>
        private long _userID;

        public long UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }
    }
}
