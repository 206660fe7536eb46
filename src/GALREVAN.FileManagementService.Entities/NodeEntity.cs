/*
 * A node row as read by NodeService, with its metadata kept as JSON text and a field list parsed
 * from it on first use.
 */
using GALREVAN.Framework.Entities.Metadata;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GALREVAN.FileManagementService.Entities
{
    public class NodeEntity
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string MetadataContent { get; set; }
        /// <summary>
        /// Cache behind MetadataContentObj. Setting MetadataContent after the first read leaves the
        /// old list in place, and a parse that yields null is retried on the next read.
        /// </summary>
        private List<MetadataField> _metadataContentObj;

        /// <summary>MetadataContent parsed once, on the first read.</summary>
        public List<MetadataField> MetadataContentObj => _metadataContentObj ??= JsonConvert.DeserializeObject<List<MetadataField>>(MetadataContent);
    }
}
