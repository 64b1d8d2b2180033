/*
 * Passes optional-subject operations through to IOptionalSubjectsRepository with no validation or
 * normalisation, returning the repository's results as they are. There are two
 * SaveStudentOptionalSubjectsAsync overloads: the request form unpacks StudentTermId and
 * SubjectCodes and makes the same repository call as the explicit form.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.Repositories.Assessment;

namespace LanvoVik.Services.Assessment
{
    public class OptionalSubjectsService : IOptionalSubjectsService
    {
        private readonly IOptionalSubjectsRepository _repo;

        public OptionalSubjectsService(IOptionalSubjectsRepository repo)
        {
            _repo = repo;
        }

        public Task<List<ClassSubjectDTO>> GetClassSubjectsAsync(
            string academicYear,
            string term,
            string @class)
            => _repo.GetClassSubjectsAsync(
                academicYear,
                term,
                @class);

        /// <summary>
        /// The bool comes straight from the repository; this layer adds no meaning to it.
        /// </summary>
        public Task<bool> ConfigureClassSubjectsAsync(
            ClassSubjectConfigDTO config)
            => _repo.ConfigureClassSubjectsAsync(config);

        /// <summary>
        /// This is the only member that awaits instead of returning the repository task, which
        /// gives the same result to callers.
        /// </summary>
        public async Task<List<StudentEnrollmentDTO>> LoadOptionalSubjectsEntryAsync(
            string academicYear,
            string term,
            string @class,
            string stream,
            string category)
            => await _repo.LoadOptionalSubjectsEntryAsync(
                academicYear,
                term,
                @class,
                stream,
                category);

        public Task<bool> ManageStudentEnrollmentAsync(
            EnrollmentRequestDTO request)
            => _repo.ManageStudentEnrollmentAsync(request);

        /// <summary>
        /// If request is null, reading StudentTermId throws NullReferenceException right away,
        /// since the method is not async.
        /// </summary>
        public Task<bool> SaveStudentOptionalSubjectsAsync(
            StudentOptionalSubjectsRequestDTO request)
            => _repo.SaveStudentOptionalSubjectsAsync(
                request.StudentTermId,
                request.SubjectCodes);

        public Task<bool> SaveStudentOptionalSubjectsAsync(
            int studentTermId,
            List<string> subjectCodes)
            => _repo.SaveStudentOptionalSubjectsAsync(
                studentTermId,
                subjectCodes);

        public Task<List<AvailableOptionalSubjectDTO>> GetAvailableOptionalSubjectsAsync(
            int studentTermId,
            string className)
            => _repo.GetAvailableOptionalSubjectsAsync(
                studentTermId,
                className);

        /// <summary>
        /// Both terms go to the repository as they are; the service does not compare them itself.
        /// </summary>
        public Task<List<MissingOptionalSubjectDto>> GetMissingOptionalSubjectsAsync(
            string academicYear,
            string sourceTerm,
            string targetTerm,
            string className,
            string stream,
            string category)
            => _repo.GetMissingOptionalSubjectsAsync(
                academicYear,
                sourceTerm,
                targetTerm,
                className,
                stream,
                category);
    }
}
