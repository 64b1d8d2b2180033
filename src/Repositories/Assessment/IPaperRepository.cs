/*
 * The contract for subject papers and their components, with each paper component able to be
 * reached by paper id or by subject code. Every method is asynchronous and takes a
 * CancellationToken that defaults to default, which is CancellationToken.None, so callers may omit
 * it.
 */
using LanvoVik.Models.Assessment;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LanvoVik.Repositories.Assessment
{
    public interface IPaperRepository
    {
        // Subject Paper methods
        Task<IEnumerable<AsstSubjectPaper>> GetAllSubjectPapersAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Every filter is optional and defaults to null, and callers name only the filters they
        /// need.
        /// </summary>
        Task<IEnumerable<AsstSubjectPaper>> GetSubjectPapersAsync(
            string academicYear = null,
            string term = null,
            string className = null,
            string stream = null,
            string subjectCode = null,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// A paper is looked up by its int paper id, with no year, term or class needed.
        /// </summary>
        Task<AsstSubjectPaper> GetSubjectPaperByIdAsync(int paperId, CancellationToken cancellationToken = default);
        Task<AsstSubjectPaper> CreateSubjectPaperAsync(AsstSubjectPaper subjectPaper, CancellationToken cancellationToken = default);
        /// <summary>
        /// The paper id is passed apart from the entity being written.
        /// </summary>
        Task<AsstSubjectPaper> UpdateSubjectPaperAsync(int paperId, AsstSubjectPaper subjectPaper, CancellationToken cancellationToken = default);
        Task<bool> DeleteSubjectPaperAsync(int paperId, CancellationToken cancellationToken = default);

        // Paper Component methods
        Task<IEnumerable<AsstPaperComponent>> GetAllPaperComponentsAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// The paper id is a nullable int defaulting to null, and subject code defaults to null, so
        /// either, both or neither can be given.
        /// </summary>
        Task<IEnumerable<AsstPaperComponent>> GetPaperComponentsAsync(
            int? paperId = null,
            string subjectCode = null,
            CancellationToken cancellationToken = default);
        Task<AsstPaperComponent> GetPaperComponentByIdAsync(int componentId, CancellationToken cancellationToken = default);
        Task<AsstPaperComponent> CreatePaperComponentAsync(AsstPaperComponent paperComponent, CancellationToken cancellationToken = default);
        /// <summary>
        /// The component id is passed apart from the entity, as with papers.
        /// </summary>
        Task<AsstPaperComponent> UpdatePaperComponentAsync(int componentId, AsstPaperComponent paperComponent, CancellationToken cancellationToken = default);
        Task<bool> DeletePaperComponentAsync(int componentId, CancellationToken cancellationToken = default);
    }
}
