/*
 * Manages student master records: most methods normalise the student number and delegate to the
 * student repository, while the fast list load calls a stored procedure directly over a connection
 * built from the "LocalConnection" string. Lookups, updates and deletes all key on the trimmed
 * upper-case number from NormalizeStudentNumber. New inserts check names and default the entry
 * date, and the three bulk operations log the batch size, then log and rethrow any failure.
 */
using Microsoft.Data.SqlClient;
using LanvoVik.DTOs.Master;
using LanvoVik.Repositories.Basic;
using System.Data;


namespace LanvoVik.Services.Master
{
    public class StudentMasterService : IStudentMasterService
    {
        private readonly IStudentMasterRepository _repository;
        private readonly ILogger<StudentMasterService> _logger;
        /// <summary>
        /// Read once in the constructor; a missing "LocalConnection" entry makes construction
        /// itself fail with InvalidOperationException rather than the first query.
        /// </summary>
        private readonly string _connectionString;


        public StudentMasterService(
            IStudentMasterRepository repository,
            ILogger<StudentMasterService> logger,
            IConfiguration configuration)
        {
            _repository = repository;
            _logger = logger;
            _connectionString = configuration.GetConnectionString("LocalConnection")
                ?? throw new InvalidOperationException("LocalConnection not found");
        }

        /// <summary>
        /// Returns one batch of students straight from the stored procedure; the connection,
        /// command and reader declared with using are all disposed when the method returns.
        /// </summary>
        public async Task<IEnumerable<StudentMasterDTOs>> LoadStudentsFastAsync(int? lastStudentId, int pageSize, string? search, string? status)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand("asst_LoadStudentMasterFast", conn)
            {
                CommandType = CommandType.StoredProcedure,
                CommandTimeout = 300 // 5 minutes for large datasets
            };

            // Null arguments are passed as DBNull.Value so the procedure receives SQL NULL for
            // them.
            cmd.Parameters.AddWithValue("@LastStudentId", lastStudentId.HasValue ? lastStudentId.Value : (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PageSize", pageSize);
            cmd.Parameters.AddWithValue("@Search", search ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@Status", status ?? (object)DBNull.Value);

            await conn.OpenAsync();
            var students = new List<StudentMasterDTOs>();

            using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // StudentId, StudentNumber, FirstName and LastName use typed getters, which throw
                // on a NULL column, so those must always be filled. Other text columns call
                // ToString on the raw value, and DBNull.ToString gives an empty string, so those
                // fields hold "" rather than null. ParentCount, PrimaryParentName and ParentsJson
                // test for DBNull and fall back to 0 or null, and the two dates use "as
                // DateTime?", which yields null.
                var student = new StudentMasterDTOs
                {
                    RowNum = Convert.ToInt64(reader["RowNum"]),
                    StudentId = reader.GetInt32(reader.GetOrdinal("StudentId")),
                    StudentNumber = reader.GetString(reader.GetOrdinal("StudentNumber")),
                    FirstName = reader.GetString(reader.GetOrdinal("FirstName")),
                    LastName = reader.GetString(reader.GetOrdinal("LastName")),
                    OtherName = reader["OtherName"]?.ToString(),
                    Gender = reader["Gender"]?.ToString(),
                    DefaultClass = reader["DefaultClass"]?.ToString(),
                    DefaultStream = reader["DefaultStream"]?.ToString(),
                    DefaultSection = reader["DefaultSection"]?.ToString(),
                    DefaultHouse = reader["DefaultHouse"]?.ToString(),
                    Category = reader["Category"]?.ToString(),
                    EntryDate = reader["EntryDate"] as DateTime?,
                    ModifiedDate = reader["ModifiedDate"] as DateTime?,
                    LIN = reader["LIN"]?.ToString(),
                    PaymentCode = reader["PaymentCode"]?.ToString(),
                    Status = reader["Status"]?.ToString(),
                    ParentCount = reader["ParentCount"] != DBNull.Value ? Convert.ToInt32(reader["ParentCount"]) : 0,
                    PrimaryParentName = reader["PrimaryParentName"] != DBNull.Value ? reader["PrimaryParentName"]?.ToString() : null,
                    ParentsJson = reader["ParentsJson"] != DBNull.Value ? reader["ParentsJson"]?.ToString() : null
                };
                students.Add(student);
            }

            return students;
        }

        public async Task<StudentMasterDTOs?> GetStudentByNumberAsync(string studentNumber)
        {
            // Normalising before the lookup lets " ab12 " and "AB12" find the same record; a null
            // number becomes an empty string instead of throwing.
            var normalized = NormalizeStudentNumber(studentNumber);
            var result = await _repository.GetStudentByNumberAsync(normalized);
            return result;
        }

        public async Task<bool> DeleteStudentAsync(string studentNumber)
        {
            var normalized = NormalizeStudentNumber(studentNumber);
            var deleted = await _repository.DeleteStudentAsync(normalized);
            if (deleted)
                _logger.LogInformation("Deleted student {StudentNumber}", normalized);
            return deleted;
        }

        public async Task<string> GetNextStudentNumberAsync()
        {
            var nextNumber = await _repository.GetNextStudentNumberAsync();
            return nextNumber;
        }

        public async Task<StudentMasterDTOs> CreateStudentAsync(StudentCreateDTO dto)
        {
            var result = await _repository.UpsertStudentMasterAsync(dto);
            return result;
        }

        public async Task<StudentMasterDTOs> UpdateStudentAsync(string studentNumber, StudentCreateDTO dto)
        {
            var normalized = NormalizeStudentNumber(studentNumber);
            // The existence check runs first so an unknown number raises KeyNotFoundException,
            // whose message shows the number as the caller passed it, before any upsert happens.
            var existing = await _repository.GetStudentByNumberAsync(normalized);
            if (existing == null)
                throw new KeyNotFoundException($"Student {studentNumber} not found");
            // The DTO's own StudentNumber is replaced with the normalised value, so the upsert
            // targets the record just found whatever the body carried.
            dto.StudentNumber = normalized;

            var result = await _repository.UpsertStudentMasterAsync(dto);
            return result;
        }

        public async Task<StudentMasterDTOs> InsertNewStudentAsync(StudentCreateDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.FirstName))
                throw new ArgumentException("FirstName is required");
            if (string.IsNullOrWhiteSpace(dto.LastName))
                throw new ArgumentException("LastName is required");

            // Only a missing entry date is filled, with local server time; a date the caller
            // supplied is kept.
            dto.EntryDate ??= DateTime.Now;

            var result = await _repository.InsertNewStudentAsync(dto);
            return result;
        }

        public async Task<StudentMasterDTOs> UpsertStudentMasterAsync(StudentCreateDTO dto)
        {
            var result = await _repository.UpsertStudentMasterAsync(dto);
            return result;
        }

        /// <summary>
        /// Example: " st0042 " becomes "ST0042" and null becomes ""; the invariant culture keeps
        /// the result independent of the server's locale.
        /// </summary>
        private static string NormalizeStudentNumber(string studentNumber)
            => (studentNumber ?? string.Empty).Trim().ToUpperInvariant();

        public async Task<EnrollmentDashboardDto> GetEnrollmentDashboardAsync()
        {
            var result = await _repository.GetEnrollmentDashboardAsync();
            return result;
        }

        public async Task<int> BulkUpsertStudentsAsync(List<StudentUpsertDto> students)
        {
            try
            {
                // The count is logged before the repository call so a failing batch can still be
                // traced; the catch logs the exception with the same count and rethrows with
                // "throw;", keeping the original stack trace.
                _logger.LogInformation("Bulk upserting {Count} students", students.Count);
                var result = await _repository.BulkUpsertStudentsAsync(students);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in bulk upsert for {Count} students", students.Count);
                throw;
            }
        }
         
        public async Task<int> BulkInsertNewStudentsAsync(List<StudentUpsertDto> students)
        {
            try
            {
                // Same log-then-rethrow pattern as the bulk upsert, applied to inserts of new
                // students.
                _logger.LogInformation("Bulk inserting {Count} new students", students.Count);
                var result = await _repository.BulkInsertNewStudentsAsync(students);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in bulk insert for {Count} students", students.Count);
                throw;
            }
        }

        public async Task<int> BulkUpdateStudentsAsync(List<StudentUpsertDto> students)
        {
            try
            {
                // Same pattern for updates; the returned int is whatever count the repository
                // reports.
                _logger.LogInformation("Bulk updating {Count} students", students.Count);
                var result = await _repository.BulkUpdateStudentsAsync(students);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in bulk update for {Count} students", students.Count);
                throw;
            }
        }
    }
}
