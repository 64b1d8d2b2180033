/*
 * The asynchronous contract that loads mark-entry grid rows from a request object and writes a
 * list of component marks back in one bulk upsert.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment
{
    public interface IMarksRepository
    {
        Task<List<StudentMarkGridRowApi>> LoadMarksGridAsync(LoadStudentMarksRequestApi request);
        Task BulkUpsertMarksAsync(List<ComponentMarkDto> rows);
        Task<List<StudentMarkGridRowApi>> LoadSubjectsForMarkEntryAsync(MarkEntryRequestApi request);
    }
}
