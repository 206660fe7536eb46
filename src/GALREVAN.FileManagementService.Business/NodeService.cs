/*
 * Reads one application's nodes with Dapper over the ads context's connection, optionally narrowed
 * to one Id, and wraps every row in a Pagination without paging. Only Code, Description and
 * MetadataContent are selected, so each NodeEntity carries its metadata as JSON that NodeEntity
 * parses on demand.
 */
using Dapper;
using GALREVAN.AdsMng.ExtendDb;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    public interface INodeService
    {
        Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel);
    }

    public class NodeService : INodeService
    {
        private readonly AdsMngExtendDbContext _dbContext;

        public NodeService(AdsMngExtendDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// The application's nodes, or only the one with the given Id.
        /// </summary>
        public async Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel)
        {
            // The Nodes table is read over AdsMngExtendDbContext's connection, so it has to sit in
            // that same database. A null @Id returns every node of the application rather than
            // none.
            var sql = @"SELECT Code, Description, MetadataContent FROM Nodes
                WHERE ApplicationId = @ApplicationId AND (@Id IS NULL OR Id = @Id)";
            // queryModel may not be null, because its Id is read here; Dapper binds that Id by
            // name to @Id.
            var parameters = new { ApplicationId = applicationId, queryModel.Id };
            var content = await _dbContext.Database.GetDbConnection().QueryAsync<NodeEntity>(sql, parameters);
            return new Pagination<NodeEntity> { Content = content };
        }
    }
}
