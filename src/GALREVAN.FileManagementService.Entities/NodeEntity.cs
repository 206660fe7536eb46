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
        public List<MetadataField> MetadataContentObj => JsonConvert.DeserializeObject<List<MetadataField>>(MetadataContent);
    }
}
