/*
 * Holds the system buffer: the first read of Buffer creates a SysBuffer, and later reads return
 * that same instance.
 */
using BelleRia.Base;

namespace BelleRia.Business
{
    /// <summary>
    /// 运行时：系统缓存（表结构、参数、菜单）
    /// </summary>
    public static partial class Runtime
    {
        private static SysBuffer buffer;

        public static SysBuffer Buffer
        {
            get { return buffer ?? (buffer = new SysBuffer()); }
        }
    }
}
