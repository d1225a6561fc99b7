/*
 * Plain data object with no Table attribute, so ObjectFactory throws for it. Advice starts empty
 * rather than null.
 */
using System;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 办理时附带的说明信息
    /// </summary>
    public class EInformation
    {
        public EInformation() { Advice = ""; }
        public string Advice { get; set; }
        public long UserId { get; set; }
        public long MessageID { get; set; }
        public long WakeUserID { get; set; }
    }
}
