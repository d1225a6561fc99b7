/*
 * Describes how a server API request is dispatched: the handling class, the reflected method on
 * it, and an optional delegate to call back. It only stores these three values; whoever builds it
 * decides which are filled.
 */
using System;
using System.Reflection;

namespace BelleRia.Base
{
    public class ServerAPIHandlerClassInfo
    {
        #region Private Member

        private Type type;
        private MethodInfo method;
        private Delegate delegateHandleMethod;

        #endregion

        #region Propertity

        /// <summary>
        /// 处理请求的类
        /// </summary>
        public Type ClassType
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 处理请求的方法
        /// </summary>
        public MethodInfo HandleMethod
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// 委托回调方法
        /// </summary>
        public Delegate HandleMethodDelegate
        {
            get { return delegateHandleMethod; }
            set { delegateHandleMethod = value; }
        }

        #endregion

    }
}
