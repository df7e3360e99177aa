using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// Abstraction that tools talk to for data access.
    /// </summary>
    public interface IAiDataProvider
    {
        /// <summary>
        /// Entities/dataSets this company can query.
        /// </summary>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Queryable entities with their columns/fields.</returns>
        List<AiProviderEntity> Entities(AiToolContext ctx);

        /// <summary>
        /// Executes a query against an entity.
        /// </summary>
        /// <param name="Request">Entity, filters, columns, sort, paging.</param>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Rows with paging info.</returns>
        AiProviderResult Query(AiProviderRequest Request, AiToolContext ctx);

        /// <summary>
        /// Discoverable operations for registry tools.
        /// </summary>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Operation definitions.</returns>
        List<AiProviderOperation> Operations(AiToolContext ctx);

        /// <summary>
        /// Expand a registry operation into proposal operations.
        /// </summary>
        /// <param name="Op">The AI-planned operation (action + parameters).</param>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <param name="nMaxOperations">Fan-out cap.</param>
        /// <param name="Warnings">Receives non-fatal expansion warnings.</param>
        /// <returns>Expanded proposal operations.</returns>
        List<System.Collections.Generic.Dictionary<string, object>> ExpandOperation(
            AiOperation Op, AiToolContext ctx, int nMaxOperations, List<string> Warnings);

        /// <summary>
        /// Checks per proposal operation.
        /// </summary>
        /// <param name="Draft">Normalized proposal draft.</param>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Warning messages.</returns>
        List<string> CheckProposal(AiProposalDraft Draft, AiToolContext ctx);

        /// <summary>
        /// Load checks over a schedule draft.
        /// </summary>
        /// <param name="Draft">Schedule draft to check.</param>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Per-shift load changes.</returns>
        List<AiLoadChange> CheckSchedule(AiScheduleDraft Draft, AiToolContext ctx);

        /// <summary>
        /// Candidates for a proposed reassignment operation.
        /// </summary>
        /// <param name="Request">Reassignment filter text and limits.</param>
        /// <param name="ctx">Active identity, resolved scope, mode.</param>
        /// <returns>Candidate reassignment targets.</returns>
        List<AiReassignCandidate> FindReassignments(AiReassignRequest Request, AiToolContext ctx);
    }
}
