/*
 * Forwards mark-grid and subject loads to IMarksRepository. Incoming mark rows are copied into
 * ComponentMarkDto items carrying StudentTermId, ComponentId and Mark, and sent to the repository
 * in one bulk call.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment
{
    public class MarksService : IMarksService
    {
        private readonly IMarksRepository _repo;

        public MarksService(IMarksRepository repo)
        {
            _repo = repo;
        }

        public Task<List<StudentMarkGridRowApi>> LoadStudentMarksGridAsync(
            LoadStudentMarksRequestApi request)
        {
            return _repo.LoadMarksGridAsync(request);
        }

        public async Task<bool> UpsertMarksAsync(MarkInputDTO dto)
        {
            // A null dto, null Rows or an empty list returns false without touching the
            // repository. True means only that the bulk call finished without throwing.
            if (dto?.Rows == null || !dto.Rows.Any())
                return false;

            var rows = dto.Rows
                .Select(r => new ComponentMarkDto
                {
                    StudentTermId = r.StudentTermId,
                    ComponentId = r.ComponentId,
                    Mark = r.Mark
                })
                .ToList();

            await _repo.BulkUpsertMarksAsync(rows);
            return true;
        }

        public Task<List<StudentMarkGridRowApi>> LoadSubjectsForMarkEntryAsync(
            MarkEntryRequestApi request)
        {
            return _repo.LoadSubjectsForMarkEntryAsync(request);
        }
    }
}
