/*
 * Declares marks entry: loading grid rows from a request object, loading subjects for entry in the
 * same row type, and upserting marks.
 */
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Services.Assessment;

public interface IMarksService
{
    Task<List<StudentMarkGridRowApi>> LoadStudentMarksGridAsync(LoadStudentMarksRequestApi request);
    Task<bool> UpsertMarksAsync(MarkInputDTO dto);
    Task<List<StudentMarkGridRowApi>> LoadSubjectsForMarkEntryAsync(MarkEntryRequestApi request);
}
