using System;

namespace BelleRia.Base
{
    /// <summary>
    /// 代码属性
    /// </summary>
    public class CodeAttribute : Attribute
    {
        /// <summary>
        /// 唯一编码
        /// </summary>
        public string Code = string.Empty;

        /// <summary>
        /// 代码属性特性
        /// </summary>
        /// <param name="code"></param>
        public CodeAttribute(string code)
        {
            // Code is a public field, so it can be reassigned after construction.
            Code = code;
        }
    }
}
