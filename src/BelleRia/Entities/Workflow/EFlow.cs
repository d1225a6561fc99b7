/*
 * Row entity for WF_Flow. The constructor starts FlowName and FlowCatalog as empty strings, so an
 * insert through ObjectFactory binds empty text rather than null.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 工作流任务（WF_Flow）
    /// </summary>
    [Table("WF_Flow")]
    public class EFlow
    {
        public EFlow() { FlowName = ""; FlowCatalog = ""; }
        public long ID { get; set; }
        public long FlowID { get; set; }
        public string FlowName { get; set; }
        /// <summary>流程类别，对应 WF_CatalogURL.StyleCatalog</summary>
        public string FlowCatalog { get; set; }
        /// <summary>业务类型，对应 System_Style.StyleID</summary>
        public long StyleID { get; set; }
    }
}
