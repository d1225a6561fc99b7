/*
 * Hands out the entity factory by delegating to ES.Framework.Data.Runtime.GetFactory.
 */
namespace BelleRia.Business
{
    public static partial class Runtime
    {
        /// <summary>
        /// 实体存取工厂，与 ES.Framework.Data.Runtime 为同一个
        /// </summary>
        public static ES.Framework.Data.ObjectFactory GetFactory()
        {
            return ES.Framework.Data.Runtime.GetFactory();
        }
    }
}
