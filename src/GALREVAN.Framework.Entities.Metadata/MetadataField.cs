/*
 * A metadata field as stored in node JSON, plus a lookup that returns the FieldValue of the first
 * field with a given name.
 */
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.Framework.Entities.Metadata
{
    public class MetadataField
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string FieldValueTexts { get; set; }
    }
}

namespace GALREVAN.Framework.Entities.Metadata.Extensions
{
    public static class MetadataExtensions
    {
        public static string GetMetaFieldValue(this IEnumerable<MetadataField> fields, string fieldName)
        {
            // The name match is exact and case-sensitive. No match gives null, duplicates give the
            // first, and a null sequence throws ArgumentNullException.
            return fields.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValue;
        }
    }
}
