/*
 * Models for the ad listing: AdsContentQueryModel carries an optional publish-date range, and each
 * AdsContentModel row keeps its related object as JSON text, which RelatedObj parses into a
 * RelatedObjectModel.
 */
using Newtonsoft.Json;
using System;

namespace GALREVAN.AdsMng.Business.Models
{
    public class AdsContentQueryModel
    {
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }

    public class AdsContentModel
    {
        public string Name { get; set; }
        public string AdsSupplierName { get; set; }
        public string AdsTypeName { get; set; }
        public string RelatedObject { get; set; }
        /// <summary>
        /// Parsed again on every read and never cached; a null column gives null, and malformed
        /// JSON throws here.
        /// </summary>
        public RelatedObjectModel RelatedObj => RelatedObject == null ? null : JsonConvert.DeserializeObject<RelatedObjectModel>(RelatedObject);
        public DateTime? PublishStartDate { get; set; }
    }

    public class RelatedObjectModel
    {
        public string ObjectName { get; set; }
    }
}
