/*
 * Translates student and student-term requests into repository calls and copies the records that
 * come back into the reply shapes, logging creates, updates, deletes and bulk upserts. Create and
 * update first copy the incoming fields into a fresh StudentBasicCreateDTO. The bulk upsert looks
 * up each student by number to choose between update and create. The add-to-term and
 * exclude-from-term paths drop rows whose numbers are blank or repeated, resolve and trim fields,
 * and tally per-row outcomes rather than stopping at the first failure.
 */
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Master;
using LanvoVik.Repositories.Basic;

namespace LanvoVik.Services.Basic
{
    public class StudentBasicService : IStudentBasicService
    {
        private readonly IStudentBasicRepository _studentBasicRepository;
        private readonly ILogger<StudentBasicService> _logger;

        public StudentBasicService(IStudentBasicRepository studentBasicRepository, ILogger<StudentBasicService> logger)
        {
            _studentBasicRepository = studentBasicRepository;
            _logger = logger;
        }

        public async Task<StudentBasicDTOs> CreateStudentAsync(StudentBasicCreateDTO dto)
        {
            // Only these nine fields reach the repository; any other value on the incoming DTO,
            // such as EntryDate, is not passed on.
            var mappedCreateDto = new StudentBasicCreateDTO
            {
                StudentNumber = dto.StudentNumber,
                AcademicYear = dto.AcademicYear,
                Term = dto.Term,
                Class = dto.Class,
                Stream = dto.Stream,
                Section = dto.Section,
                Category = dto.Category,
                PaymentCode = dto.PaymentCode,
                Status = dto.Status
            };

            var created = await _studentBasicRepository.CreateStudentAsync(mappedCreateDto);
            _logger.LogInformation("Created student {StudentNumber}", created.StudentNumber);

            // StudentTermId and EntryDate come from the record the repository returns, not from
            // the request.
            return new StudentBasicDTOs
            {
                StudentTermId = created.StudentTermId,
                StudentNumber = created.StudentNumber,
                AcademicYear = created.AcademicYear,
                Term = created.Term,
                Class = created.Class,
                Stream = created.Stream,
                Section = created.Section,
                Category = created.Category,
                Status = created.Status,
                EntryDate = created.EntryDate
            };
        }

        /// <summary>
        /// The studentNumber argument selects the row to change, while dto.StudentNumber is sent as
        /// part of the new values, so the two need not match.
        /// </summary>
        public async Task<StudentBasicDTOs?> UpdateStudentAsync(string studentNumber, StudentBasicDTOs dto)
        {
            var mappedUpdateDto = new StudentBasicCreateDTO
            {
                StudentNumber = dto.StudentNumber,
                AcademicYear = dto.AcademicYear,
                Term = dto.Term,
                Class = dto.Class,
                Stream = dto.Stream,
                Section = dto.Section,
                Category = dto.Category,
                PaymentCode = dto.PaymentCode,
                Status = dto.Status
            };

            var updated = await _studentBasicRepository.UpdateStudentAsync(studentNumber, mappedUpdateDto);
            // A null from the repository is passed straight back to the caller and nothing is
            // logged.
            if (updated == null)
            {
                return null;
            }

            _logger.LogInformation("Updated student {StudentNumber}", updated.StudentNumber);

            // Name, gender, house and LIN in the reply come from the stored record; the update
            // itself sends only the nine term fields mapped above.
            return new StudentBasicDTOs
            {
                StudentTermId = updated.StudentTermId,
                StudentNumber = updated.StudentNumber,
                FirstName = updated.FirstName,
                LastName = updated.LastName,
                OtherName = updated.OtherName,
                Gender = updated.Gender,
                Class = updated.Class,
                Stream = updated.Stream,
                Section = updated.Section,
                Category = updated.Category,
                DefaultHouse = updated.DefaultHouse,
                LIN = updated.LIN,
                Status = updated.Status,
                ModifiedDate = updated.ModifiedDate,
                EntryDate = updated.EntryDate
            };
        }

        public async Task<bool> DeleteStudentAsync(string studentNumber)
        {
            // The deletion is logged only when the repository reports true; on false the method
            // returns false without a log entry.
            var result = await _studentBasicRepository.DeleteStudentAsync(studentNumber);
            if (result)
            {
                _logger.LogInformation("Deleted student {StudentNumber}", studentNumber);
            }
            return result;
        }

        public async Task<IEnumerable<StudentBasicDTOs>> GetStudentsByYearTermClassStreamAsync(
            string academicYear,
            string term,
            string className,
            string stream,
            string? category,
            string status,
            string? search = null)
        {
            var students = await _studentBasicRepository.GetStudentsByYearTermClassStreamAsync(
                academicYear,
                term,
                className,
                stream,
                category,
                status,
                search);

            // Select is deferred, so this mapping runs when the caller enumerates the result. Null
            // Stream, Section or Category become empty strings, and ClassTeacher is always null
            // here.
            return students.Select(s => new StudentBasicDTOs
            {
                RowNum = s.RowNum,
                StudentTermId = s.StudentTermId,
                StudentNumber = s.StudentNumber,
                FirstName = s.FirstName,
                LastName = s.LastName,
                OtherName = s.OtherName,
                Gender = s.Gender,
                AcademicYear = s.AcademicYear,
                Term = s.Term,
                Class = s.Class,
                Stream = s.Stream ?? string.Empty,
                Section = s.Section ?? string.Empty,
                Category = s.Category ?? string.Empty,
                PaymentCode = s.PaymentCode,
                DefaultHouse = s.DefaultHouse,
                LIN = s.LIN,
                Status = s.Status,
                EntryDate = s.EntryDate,
                ModifiedDate = s.ModifiedDate,
                ClassTeacher = null
            });
        }

        public async Task<bool> BulkUpdateStudentTermAsync(BulkStudentTermDTO dto)
        {
            // True is returned whenever the repository call completes; a thrown exception
            // propagates instead of yielding false.
            await _studentBasicRepository.BulkUpdateStudentTermAsync(dto);
            return true;
        }

        public async Task UpsertStudentTermAsync(StudentTermEditDTO dto)
        {
            await _studentBasicRepository.UpsertStudentTermAsync(dto);
        }

        public async Task<string> GetNextStudentNumberAsync()
        {
            return await _studentBasicRepository.GetNextStudentNumberAsync();
        }

        public async Task<DashboardStatsDTO> GetDashboardStatsAsync(string academicYear, string term, string? className = null, string? stream = null)
        {
            // Null className or stream are passed through unchanged.
            return await _studentBasicRepository.GetDashboardStatsAsync(academicYear, term, className, stream);
        }

        /// <summary>
        /// Students are handled one after another, with a lookup followed by an update or a create
        /// for each. An exception on any row ends the loop and returns false, and this method does
        /// not undo rows handled before it.
        /// </summary>
        public async Task<bool> BulkUpsertBasicStudentsAsync(List<StudentBasicBulkRowDTO> students)
        {
            try
            {
                foreach (var student in students)
                {
                    // The bulk row's default class, stream and section fill the term fields, and
                    // unlike CreateStudentAsync its EntryDate is passed on.
                    var basicCreateDto = new StudentBasicCreateDTO
                    {
                        StudentNumber = student.StudentNumber,
                        AcademicYear = student.AcademicYear,
                        Term = student.Term,
                        Class = student.DefaultClass,
                        Stream = student.DefaultStream,
                        Section = student.DefaultSection,
                        Category = student.Category,
                        PaymentCode = student.PaymentCode,
                        Status = student.Status,
                        EntryDate = student.EntryDate
                    };

                    // Duplicate numbers in the list are not collapsed, so each occurrence is
                    // looked up and written in turn.
                    var existingStudent = await _studentBasicRepository.GetStudentByNumberAsync(student.StudentNumber);

                    if (existingStudent != null)
                    {
                        // Update existing student
                        await _studentBasicRepository.UpdateStudentAsync(student.StudentNumber, basicCreateDto);
                    }
                    else
                    {
                        // Create new student
                        await _studentBasicRepository.CreateStudentAsync(basicCreateDto);
                    }
                }

                // The logged count is the full list size, because this line is reached only when
                // no row threw.
                _logger.LogInformation("Bulk upserted {Count} students", students.Count);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during bulk upsert of students");
                return false;
            }
        }

        public async Task<IEnumerable<StudentNotInTermDTO>> GetStudentsNotInTermAsync(string academicYear, string term)
        {
            var students = await _studentBasicRepository.GetStudentsNotInTermAsync(academicYear, term);
            // The ?? fallbacks replace only null. An empty DefaultClass stays empty, unlike the
            // whitespace checks in GetStudentsMissingBetweenTermsAsync.
            return students.Select(s => new StudentNotInTermDTO
            {
                StudentId = s.StudentId,
                StudentTermId = s.StudentTermId,
                StudentNumber = s.StudentNumber,
                FirstName = s.FirstName,
                LastName = s.LastName,
                OtherName = s.OtherName,
                Gender = s.Gender,
                DefaultClass = s.DefaultClass ?? s.Class,
                DefaultStream = s.DefaultStream ?? s.Stream,
                DefaultSection = s.DefaultSection ?? s.Section,
                DefaultHouse = s.DefaultHouse,
                Category = s.Category,
                LIN = s.LIN,
                PaymentCode = s.PaymentCode,
                Status = s.Status,
                EntryDate = s.EntryDate,
                ModifiedDate = s.ModifiedDate
            });
        }

        public async Task<IEnumerable<StudentNotInTermDTO>> GetStudentsMissingBetweenTermsAsync(string academicYear, string sourceTerm, string targetTerm)
        {
            var students = await _studentBasicRepository.GetStudentsMissingBetweenTermsAsync(academicYear, sourceTerm, targetTerm);
            // The term fields prefer the term value and the default fields prefer the default, and
            // each fills in for the other when blank. For example, Class "S2" with DefaultClass
            // null gives "S2" in both.
            return students.Select(s => new StudentNotInTermDTO
            {
                StudentId = s.StudentId,
                StudentTermId = s.StudentTermId,
                StudentNumber = s.StudentNumber,
                FirstName = s.FirstName,
                LastName = s.LastName,
                OtherName = s.OtherName,
                Gender = s.Gender,
                Class = !string.IsNullOrWhiteSpace(s.Class) ? s.Class : s.DefaultClass,
                Stream = !string.IsNullOrWhiteSpace(s.Stream) ? s.Stream : s.DefaultStream,
                Section = !string.IsNullOrWhiteSpace(s.Section) ? s.Section : s.DefaultSection,
                DefaultClass = !string.IsNullOrWhiteSpace(s.DefaultClass) ? s.DefaultClass : s.Class,
                DefaultStream = !string.IsNullOrWhiteSpace(s.DefaultStream) ? s.DefaultStream : s.Stream,
                DefaultSection = !string.IsNullOrWhiteSpace(s.DefaultSection) ? s.DefaultSection : s.Section,
                Category = s.Category,
                DefaultHouse = s.DefaultHouse,
                PaymentCode = s.PaymentCode,
                Status = s.Status,
                LIN = s.LIN,
                EntryDate = s.EntryDate,
                ModifiedDate = s.ModifiedDate
            });
        }

        /// <summary>
        /// Rows with a blank number are dropped without being counted. Repeats are grouped by
        /// trimmed number ignoring case, so " s001" and "S001 " fall into one group and only the
        /// first row is kept.
        /// </summary>
        public async Task<(int SuccessCount, int FailureCount)> AddStudentsToTermAsync(AddStudentsToTermDTO request)
        {
            var successCount = 0;
            var failureCount = 0;
            var targetStudents = request.Students
                .Where(s => !string.IsNullOrWhiteSpace(s.StudentNumber))
                .GroupBy(s => s.StudentNumber.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

            foreach (var student in targetStudents)
            {
                // For the class, the row's Class is tried first, then ClassName, then
                // DefaultClass. With Class "  " and ClassName " S3", the result is "S3".
                var resolvedClass = FirstNotEmpty(student.Class, student.ClassName, student.DefaultClass);
                var resolvedStream = FirstNotEmpty(student.Stream, student.DefaultStream);
                var resolvedSection = FirstNotEmpty(student.Section, student.DefaultSection);

                // A row with no resolvable class counts as a failure and never reaches the
                // repository.
                if (string.IsNullOrWhiteSpace(resolvedClass))
                {
                    failureCount++;
                    continue;
                }

                // Category and PaymentCode become null when blank, and a blank status defaults to
                // "Active".
                var createDto = new StudentTermCreateDTO
                {
                    AcademicYear = request.AcademicYear.Trim(),
                    Term = request.Term.Trim(),
                    StudentNumber = student.StudentNumber.Trim(),
                    Class = resolvedClass,
                    Stream = resolvedStream,
                    Section = resolvedSection,
                    Category = Normalize(student.Category),
                    PaymentCode = Normalize(student.PaymentCode),
                    Status = string.IsNullOrWhiteSpace(student.Status) ? "Active" : student.Status.Trim()
                };

                // A false result and an exception are both tallied as one failure, and the
                // exception itself is discarded.
                try
                {
                    var ok = await _studentBasicRepository.AddStudentToTermAsync(createDto);
                    if (ok)
                    {
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                    }
                }
                catch
                {
                    failureCount++;
                }
            }

            // The two counts sum to the number of distinct non-blank student numbers. For example,
            // five rows with one blank and one repeat give a total of three.
            return (successCount, failureCount);
        }

        /// <summary>
        /// Returns the first value that is not null or whitespace, trimmed, or null when none
        /// qualifies, as happens with no arguments.
        /// </summary>
        private static string? FirstNotEmpty(params string?[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Whitespace-only and null both become null, so the repository never receives a blank
        /// string from this helper.
        /// </summary>
        private static string? Normalize(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        public async Task<(int SuccessCount, int FailureCount)> ExcludeStudentFromTermAsync(ExcludeStudentFromTermDTO request)
        {
            int successCount = 0;
            int failureCount = 0;

            // The filtering and grouping match AddStudentsToTermAsync, so blank numbers are
            // dropped uncounted and only the first row per number is kept.
            var updatedStudents = request.Students
                .Where(s => !string.IsNullOrWhiteSpace(s.StudentNumber))
                .GroupBy(s => s.StudentNumber.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

            foreach (var student in updatedStudents)
            {
                // Year, term, class, stream and StudentNumber are trimmed, as in
                // AddStudentsToTermAsync; the row fields go through as given. Class and stream come
                // from the request, not from each student.
                var mappedDto = new StudentTermCreateDTO
                {
                    AcademicYear = request.AcademicYear?.Trim(),
                    Term = request.Term?.Trim(),
                    Class = request.Class?.Trim(),
                    Stream = request.Stream?.Trim(),
                    StudentNumber = student.StudentNumber.Trim(),
                    PaymentCode = student.PaymentCode,
                    Category = student.Category,
                    Section = student.Section,
                    Status = string.IsNullOrWhiteSpace(student.Status) ? "INACTIVE" : student.Status
                };

                // As in the add path, each row's exception is counted as a failure, so one bad row
                // does not stop the rest.
                try
                {
                    var result = await _studentBasicRepository.ExcludeStudentFromTermAsync(mappedDto);
                    if (result)
                    {
                        successCount++;
                    }
                    else
                    {
                        failureCount++;
                    }
                }
                catch
                {
                    failureCount++;
                }
            }

            // As in the add path, the sum covers only distinct non-blank numbers. Unlike the add
            // path, a blank status here defaults to "INACTIVE" and a non-blank one is passed
            // untrimmed.
            return (successCount, failureCount);
        }
    }
}
