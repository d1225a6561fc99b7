/*
 * Row entity for WF_CatalogURL, stored through ObjectFactory. ID is the identity key; the other
 * properties map to same-named columns.
 */
using System;
using ES.Framework.Data;

namespace BelleRia.Entities.Workflow
{
    /// <summary>
    /// 流程类别对应的业务表（WF_CatalogURL）
    /// </summary>
    [Table("WF_CatalogURL")]
    public class ECatalogURL
    {
        public long ID { get; set; }
        public string StyleCatalog { get; set; }
        public string DBTableName { get; set; }
        public string DBKey { get; set; }
    }
}
