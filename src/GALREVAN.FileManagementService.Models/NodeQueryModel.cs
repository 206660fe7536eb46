/*
 * Optional node Id filter; left null, NodeService returns every node of the application.
 */
using System;

namespace GALREVAN.FileManagementService.Models
{
    public class NodeQueryModel
    {
        public Guid? Id { get; set; }
    }
}
