/*
 * Wraps a set of SQL Server stored procedures for parents, their links to students, and the online
 * parent registration and login flow, returning DTOs or simple success values. Each public method
 * opens its own SqlConnection from the context's connection string, builds a stored-procedure
 * command through the two AddParameter overloads, runs it, and maps the result with shared reader
 * helpers such as MapParent, MapParentStudent and MapOnlineParent. Writes report their outcome by
 * converting a single scalar to bool or int, while lists and lookups read rows by column name. The
 * only instance state is the injected context, so methods can be called in any order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Data;
using LanvoVik.Data;
using LanvoVik.DTOs.Parents;

namespace LanvoVik.Repositories.Parents
{
    /// <summary>
    /// Every member reads or writes through a stored procedure on a connection of its own, opened
    /// with the injected SchoolDbContext's connection string, so this class adds no SQL of its own. The column names read back and
    /// the parameter names sent must match those procedures exactly.
    /// </summary>
    public class ParentRepository : IParentRepository
    {
        /// <summary>
        /// The context is used only to obtain a connection string. None of the methods query
        /// through it or share its connection, so work done here does not take part in a
        /// transaction begun on the context's own connection.
        /// </summary>
        private readonly SchoolDbContext _context;

        /// <summary>
        /// The context must be configured for a relational provider, because every operation calls
        /// GetConnectionString on it. It is stored without a null check.
        /// </summary>
        public ParentRepository(SchoolDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// A null, empty or whitespace-only term lists every parent through asst_GetAllParents. Any
        /// other term is trimmed and sent to asst_SearchParents, so "  Ann " is sent as "Ann" and "
        /// " behaves like null. Both procedures feed MapParent, so they must return the same
        /// columns, including StudentCount. An empty result yields an empty list, never null.
        /// </summary>
        public async Task<List<ParentDTO>> GetParentsAsync(string? searchTerm = null)
        {
            var parents = new List<ParentDTO>();

            // Each call opens a fresh connection. The using declarations dispose the reader,
            // command and connection in reverse order when the method returns, so the reader is
            // closed before its connection.
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            // The procedure name and the parameter list are chosen by the same whitespace test.
            // The search procedure therefore always receives @SearchTerm, and the list-all
            // procedure never does.
            command.CommandText = string.IsNullOrWhiteSpace(searchTerm)
                ? "asst_GetAllParents"
                : "asst_SearchParents";
            command.CommandType = CommandType.StoredProcedure;

            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                AddParameter(command, "@SearchTerm", DbType.String, 150, searchTerm.Trim());
            }

            // Rows stream from the reader one at a time. MapParent reads every column by name, so
            // a missing column raises an exception on the first row instead of leaving a default
            // value.
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                parents.Add(MapParent(reader));
            }

            return parents;
        }

        /// <summary>
        /// Only the first row is read. If the procedure returns no row the method returns null, and
        /// any further rows are ignored.
        /// </summary>
        public async Task<ParentDTO?> GetParentByIdAsync(int parentId)
        {
            ParentDTO? parent = null;

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_GetParentById";
            command.CommandType = CommandType.StoredProcedure;
            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                parent = MapParent(reader);
            }

            return parent;
        }

        /// <summary>
        /// Looks up links by student number, which is sent as a 50-character string. Each row goes
        /// through MapParentStudent, which combines parent details with the link flags. A student
        /// with no links gives an empty list.
        /// </summary>
        public async Task<List<ParentStudentDTO>> GetStudentParentsAsync(string studentNumber)
        {
            var parents = new List<ParentStudentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_GetStudentParents";
            command.CommandType = CommandType.StoredProcedure;
            AddParameter(command, "@StudentNumber", DbType.String, 50, studentNumber);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                parents.Add(MapParentStudent(reader));
            }

            return parents;
        }

        /// <summary>
        /// The mirror of GetStudentParentsAsync, keyed by parent id. It reuses MapParentStudent, so
        /// the procedure must return the same column set, including ParentStatus and
        /// RelationshipStatus.
        /// </summary>
        public async Task<List<ParentStudentDTO>> GetParentStudentsAsync(int parentId)
        {
            var students = new List<ParentStudentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_GetParentStudents";
            command.CommandType = CommandType.StoredProcedure;
            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                students.Add(MapParentStudent(reader));
            }

            return students;
        }

        /// <summary>
        /// Sends the parent's details together with a first student link in one procedure call.
        /// Null string fields are sent as SQL NULL by the sized AddParameter overload, while the
        /// three flags go through the unsized overload as booleans. The method returns the integer
        /// in the first cell of the first row, or 0 when the procedure returns no value.
        /// </summary>
        public async Task<int> CreateParentAsync(CreateParentDTO dto)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_CreateParent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentName", DbType.String, 150, dto.ParentName);
            AddParameter(command, "@PhoneNumber", DbType.String, 50, dto.PhoneNumber);
            AddParameter(command, "@AlternativePhone", DbType.String, 50, dto.AlternativePhone);
            AddParameter(command, "@Email", DbType.String, 150, dto.Email);
            AddParameter(command, "@Address", DbType.String, 250, dto.Address);
            AddParameter(command, "@NationalId", DbType.String, 50, dto.NationalId);
            AddParameter(command, "@Occupation", DbType.String, 100, dto.Occupation);
            AddParameter(command, "@StudentNumber", DbType.String, 50, dto.StudentNumber);
            AddParameter(command, "@Relationship", DbType.String, 50, dto.Relationship);
            AddParameter(command, "@IsPrimary", DbType.Boolean, dto.IsPrimary);
            AddParameter(command, "@CanReceiveSMS", DbType.Boolean, dto.CanReceiveSMS);
            AddParameter(command, "@CanReceiveEmail", DbType.Boolean, dto.CanReceiveEmail);

            // ExecuteScalarAsync returns the first column of the first row. It gives null when
            // there are no rows and DBNull.Value when that cell holds SQL NULL, so the check below
            // tests for both.
            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return 0;
            }

            // Convert.ToInt32 accepts any numeric cell type, so a decimal 57 becomes 57. A string
            // that is not a number throws FormatException instead of returning 0.
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Links an already stored parent to a student by student number, with the relationship and
        /// the three contact flags. The result is true only when the procedure's first cell
        /// converts to true; no row or a NULL gives false.
        /// </summary>
        public async Task<bool> AddExistingParentToStudentAsync(int parentId, AddExistingParentDTO dto)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_AddExistingParentToStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            AddParameter(command, "@StudentNumber", DbType.String, 50, dto.StudentNumber);
            AddParameter(command, "@Relationship", DbType.String, 50, dto.Relationship);
            AddParameter(command, "@IsPrimary", DbType.Boolean, dto.IsPrimary);
            AddParameter(command, "@CanReceiveSMS", DbType.Boolean, dto.CanReceiveSMS);
            AddParameter(command, "@CanReceiveEmail", DbType.Boolean, dto.CanReceiveEmail);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            // Convert.ToBoolean passes a bit value through and maps a numeric 0 to false and any
            // other number to true. A text cell must read "True" or "False", so "1" stored as text
            // would throw FormatException. Every boolean-returning write in this class uses the
            // same rule.
            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Updates only the parent's own fields, keyed by dto.ParentId. Student links and their
        /// flags are not sent here; UpdateParentStudentAsync changes those.
        /// </summary>
        public async Task<bool> UpdateParentAsync(UpdateParentDTO dto)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_UpdateParent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, dto.ParentId);
            AddParameter(command, "@ParentName", DbType.String, 150, dto.ParentName);
            AddParameter(command, "@PhoneNumber", DbType.String, 50, dto.PhoneNumber);
            AddParameter(command, "@AlternativePhone", DbType.String, 50, dto.AlternativePhone);
            AddParameter(command, "@Email", DbType.String, 150, dto.Email);
            AddParameter(command, "@Address", DbType.String, 250, dto.Address);
            AddParameter(command, "@NationalId", DbType.String, 50, dto.NationalId);
            AddParameter(command, "@Occupation", DbType.String, 100, dto.Occupation);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Changes one link row, identified by its own link id rather than by parent and student.
        /// Relationship and the three flags are all sent on every call.
        /// </summary>
        public async Task<bool> UpdateParentStudentAsync(int parentStudentId, UpdateParentStudentDTO dto)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_UpdateParentStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentStudentId", DbType.Int32, parentStudentId);
            AddParameter(command, "@Relationship", DbType.String, 50, dto.Relationship);
            AddParameter(command, "@IsPrimary", DbType.Boolean, dto.IsPrimary);
            AddParameter(command, "@CanReceiveSMS", DbType.Boolean, dto.CanReceiveSMS);
            AddParameter(command, "@CanReceiveEmail", DbType.Boolean, dto.CanReceiveEmail);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Works on a link id, not a parent id; the parent record itself is handled by
        /// DeactivateParentAsync. RestoreParentStudentAsync takes the same link id.
        /// </summary>
        public async Task<bool> RemoveParentFromStudentAsync(int parentStudentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_RemoveParentFromStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentStudentId", DbType.Int32, parentStudentId);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Counterpart to RemoveParentFromStudentAsync, keyed by the same link id. It returns false
        /// when the procedure yields no value.
        /// </summary>
        public async Task<bool> RestoreParentStudentAsync(int parentStudentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_RestoreParentStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentStudentId", DbType.Int32, parentStudentId);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Takes only the link id. Whether and how other links of the same student lose their
        /// primary flag is decided inside the procedure, not here.
        /// </summary>
        public async Task<bool> SetPrimaryParentAsync(int parentStudentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_SetPrimaryParent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentStudentId", DbType.Int32, parentStudentId);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Keyed by parent id; RestoreParentAsync takes the same id. As with the other writes, a
        /// scalar that cannot be converted to a boolean throws instead of returning false.
        /// </summary>
        public async Task<bool> DeactivateParentAsync(int parentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_DeactivateParent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Same shape as DeactivateParentAsync with a different procedure name. A false result
        /// covers both a procedure that returned 0 and one that returned nothing.
        /// </summary>
        public async Task<bool> RestoreParentAsync(int parentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_RestoreParent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Builds a ParentDTO from the current row. ParentNumber and ParentName fall back to an
        /// empty string when NULL, while the other text and date fields stay null. ParentId and
        /// StudentCount use GetInt32, so a NULL in either throws InvalidCastException; procedures
        /// feeding this mapper must supply a count, such as 0 for a parent with no students.
        /// </summary>
        private static ParentDTO MapParent(System.Data.Common.DbDataReader reader)
        {
            return new ParentDTO
            {
                ParentId = GetInt32(reader, "ParentId"),
                ParentNumber = GetNullableString(reader, "ParentNumber") ?? string.Empty,
                ParentName = GetNullableString(reader, "ParentName") ?? string.Empty,
                PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                AlternativePhone = GetNullableString(reader, "AlternativePhone"),
                Email = GetNullableString(reader, "Email"),
                Address = GetNullableString(reader, "Address"),
                NationalId = GetNullableString(reader, "NationalId"),
                Occupation = GetNullableString(reader, "Occupation"),
                Status = GetNullableString(reader, "Status"),
                CreatedDate = GetNullableDateTime(reader, "CreatedDate"),
                ModifiedDate = GetNullableDateTime(reader, "ModifiedDate"),
                StudentCount = GetInt32(reader, "StudentCount")
            };
        }

        /// <summary>
        /// Shared mapper for every list of parent–student links, including pending requests and the
        /// online parent's authorised students. All twenty columns are read unconditionally, so
        /// each procedure routed here must return every one of them. StudentId is the only nullable
        /// integer. IsPrimary, CanReceiveSMS and CanReceiveEmail must be non-NULL, or the
        /// conversion throws.
        /// </summary>
        private static ParentStudentDTO MapParentStudent(System.Data.Common.DbDataReader reader)
        {
            return new ParentStudentDTO
            {
                ParentStudentId = GetInt32(reader, "ParentStudentId"),
                ParentId = GetInt32(reader, "ParentId"),
                ParentNumber = GetNullableString(reader, "ParentNumber") ?? string.Empty,
                StudentNumber = GetNullableString(reader, "StudentNumber") ?? string.Empty,
                StudentId = GetNullableInt32(reader, "StudentId"),
                FirstName = GetNullableString(reader, "FirstName"),
                LastName = GetNullableString(reader, "LastName"),
                OtherName = GetNullableString(reader, "OtherName"),
                Gender = GetNullableString(reader, "Gender"),
                ParentName = GetNullableString(reader, "ParentName"),
                Relationship = GetNullableString(reader, "Relationship"),
                PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                AlternativePhone = GetNullableString(reader, "AlternativePhone"),
                Email = GetNullableString(reader, "Email"),
                Address = GetNullableString(reader, "Address"),
                IsPrimary = GetBoolean(reader, "IsPrimary"),
                CanReceiveSMS = GetBoolean(reader, "CanReceiveSMS"),
                CanReceiveEmail = GetBoolean(reader, "CanReceiveEmail"),
                ParentStatus = GetNullableString(reader, "ParentStatus"),
                RelationshipStatus = GetNullableString(reader, "RelationshipStatus")
            };
        }

        /// <summary>
        /// Returns null for SQL NULL and otherwise the value's ToString, so a non-text column still
        /// maps; an integer 12 becomes "12". The indexer throws if the column is absent, which is
        /// why MapOnlineParent guards its optional columns with HasColumn.
        /// </summary>
        private static string? GetNullableString(System.Data.Common.DbDataReader reader, string columnName)
        {
            if (reader[columnName] == DBNull.Value)
            {
                return null;
            }

            // ToString on a date or decimal value uses the current culture, so such columns read
            // through this helper produce text that depends on the server's culture settings.
            return reader[columnName]?.ToString();
        }

        /// <summary>
        /// Non-nullable read. Convert.ToInt32 throws InvalidCastException on DBNull, so use this
        /// only for columns the procedure never leaves NULL; GetNullableInt32 covers the others.
        /// </summary>
        private static int GetInt32(System.Data.Common.DbDataReader reader, string columnName)
        {
            return Convert.ToInt32(reader[columnName]);
        }

        /// <summary>
        /// Same conversion as GetInt32, but SQL NULL returns null. A value outside the Int32 range,
        /// such as a bigint above 2,147,483,647, throws OverflowException.
        /// </summary>
        private static int? GetNullableInt32(System.Data.Common.DbDataReader reader, string columnName)
        {
            if (reader[columnName] == DBNull.Value)
            {
                return null;
            }

            return Convert.ToInt32(reader[columnName]);
        }

        /// <summary>
        /// There is no NULL handling here, so DBNull throws InvalidCastException. A bit column
        /// arrives as bool; an integer column maps 0 to false and any other value to true.
        /// </summary>
        private static bool GetBoolean(System.Data.Common.DbDataReader reader, string columnName)
        {
            return Convert.ToBoolean(reader[columnName]);
        }

        /// <summary>
        /// Returns null for SQL NULL. A datetime column is passed through as is, while a text
        /// column is parsed with the current culture, so its string form must match that culture.
        /// </summary>
        private static DateTime? GetNullableDateTime(System.Data.Common.DbDataReader reader, string columnName)
        {
            if (reader[columnName] == DBNull.Value)
            {
                return null;
            }

            return Convert.ToDateTime(reader[columnName]);
        }

        public async Task<int> OnlineParentRegisterAsync(OnlineParentRegisterDTO dto, string passwordHash)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentRegister";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentName", DbType.String, 150, dto.ParentName);
            AddParameter(command, "@PhoneNumber", DbType.String, 50, dto.PhoneNumber);
            AddParameter(command, "@AlternativePhone", DbType.String, 50, dto.AlternativePhone);
            AddParameter(command, "@Email", DbType.String, 150, dto.Email);
            AddParameter(command, "@Address", DbType.String, 250, dto.Address);
            AddParameter(command, "@NationalId", DbType.String, 50, dto.NationalId);
            AddParameter(command, "@Occupation", DbType.String, 100, dto.Occupation);
            AddParameter(command, "@Username", DbType.String, 100, dto.Username);
            AddParameter(command, "@PasswordHash", DbType.String, 500, passwordHash);
            AddParameter(command, "@RegistrationStudentName", DbType.String, 150, dto.RegistrationStudentName);

            // The output parameter is built by hand because AddParameter always leaves Direction
            // at its default of Input. No Size is needed for a fixed-width Int32.
            var parentIdParameter = command.CreateParameter();
            parentIdParameter.ParameterName = "@ParentId";
            parentIdParameter.DbType = DbType.Int32;
            parentIdParameter.Direction = ParameterDirection.Output;
            command.Parameters.Add(parentIdParameter);

            // Output parameter values are filled in once the command completes, so Value is read
            // only after this await.
            await command.ExecuteNonQueryAsync();

            // If the procedure never assigns @ParentId, Value stays NULL and the method returns 0,
            // so 0 stands for "no id".
            if (parentIdParameter.Value == null || parentIdParameter.Value == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToInt32(parentIdParameter.Value);
        }

        /// <summary>
        /// Looks up an online account by phone number and username only; no password or hash is
        /// sent. The row comes back with PasswordHash, so any comparison happens after this method
        /// returns. No row gives null, and only the first row is mapped.
        /// </summary>
        public async Task<OnlineParentAuthDTO?> OnlineParentLoginAsync(string phoneNumber, string username)
        {
            OnlineParentAuthDTO? parent = null;

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentLogin";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@PhoneNumber", DbType.String, 50, phoneNumber);
            AddParameter(command, "@Username", DbType.String, 100, username);

            // This row is mapped inline because it includes PasswordHash, which MapOnlineParent
            // does not read.
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                parent = new OnlineParentAuthDTO
                {
                    ParentId = GetInt32(reader, "ParentId"),
                    ParentNumber = GetNullableString(reader, "ParentNumber") ?? string.Empty,
                    ParentName = GetNullableString(reader, "ParentName") ?? string.Empty,
                    PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                    AlternativePhone = GetNullableString(reader, "AlternativePhone"),
                    Email = GetNullableString(reader, "Email"),
                    Address = GetNullableString(reader, "Address"),
                    NationalId = GetNullableString(reader, "NationalId"),
                    Occupation = GetNullableString(reader, "Occupation"),
                    Username = GetNullableString(reader, "Username"),
                    PasswordHash = GetNullableString(reader, "PasswordHash"),
                    Status = GetNullableString(reader, "Status"),
                    CreatedDate = GetNullableDateTime(reader, "CreatedDate"),
                    ModifiedDate = GetNullableDateTime(reader, "ModifiedDate")
                };
            }

            return parent;
        }

        /// <summary>
        /// One-row profile read. MapOnlineParent tolerates missing registration columns and a
        /// missing StudentCount, so this procedure may return a narrower row than the
        /// pending-registrations list.
        /// </summary>
        public async Task<OnlineParentDTO?> OnlineParentGetProfileAsync(int parentId)
        {
            OnlineParentDTO? parent = null;

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetProfile";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                parent = MapOnlineParent(reader);
            }

            return parent;
        }

        /// <summary>
        /// The procedure decides which links count as authorised. This method maps whatever rows it
        /// returns through MapParentStudent, and no rows gives an empty list.
        /// </summary>
        public async Task<List<ParentStudentDTO>> OnlineParentGetStudentsAsync(int parentId)
        {
            var students = new List<ParentStudentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetAuthorizedStudents";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                students.Add(MapParentStudent(reader));
            }

            return students;
        }


        /// <summary>
        /// Builds the online parent's dashboard from one procedure that returns several result sets
        /// in a fixed order: parent, linked students with term placement, pending requests, current
        /// term, one set skipped unread, holidays, then announcements. Each set is read only if
        /// NextResultAsync reports that it exists, so a shorter batch leaves the later parts of the
        /// dashboard as constructed. Adding, removing or reordering a set in the procedure shifts
        /// every later mapping.
        /// </summary>
        public async Task<ParentDashboardDTO> OnlineParentGetDashboardAsync(
            int parentId,
            string? academicYear = null,
            string? term = null)
        {
            var dashboard = new ParentDashboardDTO();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentDashboard";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            // Blank or whitespace filters become DBNull.Value, and real values are trimmed, so "
            // Term 1 " is sent as "Term 1". What a NULL filter selects is left to the procedure.
            AddParameter(command, "@AcademicYear", DbType.String, 50,
                string.IsNullOrWhiteSpace(academicYear) ? DBNull.Value : academicYear.Trim());
            AddParameter(command, "@Term", DbType.String, 50,
                string.IsNullOrWhiteSpace(term) ? DBNull.Value : term.Trim());

            // The reader starts on the first result set, so the parent row is read without calling
            // NextResultAsync. Only that set's first row is used; NextResultAsync discards the
            // rest.
            using var reader = await command.ExecuteReaderAsync();

            // First row - Parent
            if (await reader.ReadAsync())
            {
                dashboard.Parent = new OnlineParentDTO
                {
                    ParentId = GetInt32(reader, "ParentId"),
                    ParentNumber = GetNullableString(reader, "ParentNumber") ?? string.Empty,
                    ParentName = GetNullableString(reader, "ParentName") ?? string.Empty,
                    PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                    AlternativePhone = GetNullableString(reader, "AlternativePhone"),
                    Email = GetNullableString(reader, "Email"),
                    Address = GetNullableString(reader, "Address"),
                    NationalId = GetNullableString(reader, "NationalId"),
                    Occupation = GetNullableString(reader, "Occupation"),
                    Username = GetNullableString(reader, "Username"),
                    Status = GetNullableString(reader, "Status"),
                    CreatedDate = GetNullableDateTime(reader, "CreatedDate"),
                    ModifiedDate = GetNullableDateTime(reader, "ModifiedDate"),
                    RegistrationExpiresDate = GetNullableDateTime(reader, "RegistrationExpiresDate"),
                    RegistrationStudentName = GetNullableString(reader, "RegistrationStudentName")
                };
            }

            // Second result set - Students
            if (await reader.NextResultAsync())
            {
                // Each student row combines link fields with the selected term's placement.
                // StudentId and StudentTermId are nullable here, so a row with NULL in them maps
                // instead of throwing.
                while (await reader.ReadAsync())
                {
                    dashboard.Students.Add(new ParentDashboardStudentDTO
                    {
                        ParentStudentId = GetInt32(reader, "ParentStudentId"),
                        ParentId = GetInt32(reader, "ParentId"),
                        StudentNumber = GetNullableString(reader, "StudentNumber") ?? string.Empty,
                        StudentId = GetNullableInt32(reader, "StudentId"),
                        FirstName = GetNullableString(reader, "FirstName"),
                        LastName = GetNullableString(reader, "LastName"),
                        OtherName = GetNullableString(reader, "OtherName"),
                        Gender = GetNullableString(reader, "Gender"),
                        Relationship = GetNullableString(reader, "Relationship"),
                        IsPrimary = GetBoolean(reader, "IsPrimary"),
                        CanReceiveSMS = GetBoolean(reader, "CanReceiveSMS"),
                        CanReceiveEmail = GetBoolean(reader, "CanReceiveEmail"),
                        LinkStatus = GetNullableString(reader, "LinkStatus"),
                        StudentStatus = GetNullableString(reader, "StudentStatus"),
                        StudentTermId = GetNullableInt32(reader, "StudentTermId"),
                        AcademicYear = GetNullableString(reader, "AcademicYear"),
                        Term = GetNullableString(reader, "Term"),
                        Class = GetNullableString(reader, "Class"),
                        Stream = GetNullableString(reader, "Stream"),
                        Section = GetNullableString(reader, "Section"),
                        Category = GetNullableString(reader, "Category"),
                        StudentTermStatus = GetNullableString(reader, "StudentTermStatus")
                    });
                }
            }

            // Third result set - Pending student requests
            if (await reader.NextResultAsync())
            {
                // Pending requests reuse MapParentStudent, so this set must carry the same twenty
                // columns as the link lists elsewhere.
                while (await reader.ReadAsync())
                {
                    dashboard.PendingStudents.Add(MapParentStudent(reader));
                }
            }

            // Fourth result set - Current academic year/term
            if (await reader.NextResultAsync())
            {
                // Only the first row is taken. TermId goes through GetInt32, so a NULL there
                // throws even though the dates are nullable. If no row comes back, CurrentTerm
                // keeps whatever value the new dashboard held.
                if (await reader.ReadAsync())
                {
                    dashboard.CurrentTerm = new ParentDashboardTermDTO
                    {
                        AcademicYear = GetNullableString(reader, "AcademicYear") ?? string.Empty,
                        Term = GetNullableString(reader, "Term") ?? string.Empty,
                        TermBegin = GetNullableDateTime(reader, "TermBegin"),
                        TermEnd = GetNullableDateTime(reader, "TermEnd"),
                        NextTermBegin = GetNullableDateTime(reader, "NextTermBegin"),
                        TermId = GetInt32(reader, "TermId")
                    };
                }
            }

            // The term summary set before the holidays is not shown here
            await reader.NextResultAsync();

            // Fifth result set - Holidays
            if (await reader.NextResultAsync())
            {
                // The unconditional NextResultAsync above always moves past one set, so this block
                // reads the set after it. StartDate and EndDate are non-nullable here, and a NULL
                // in either throws InvalidCastException.
                while (await reader.ReadAsync())
                {
                    dashboard.Holidays.Add(new ParentDashboardHolidayDTO
                    {
                        Id = GetInt32(reader, "Id"),
                        Title = GetNullableString(reader, "Title") ?? string.Empty,
                        Description = GetNullableString(reader, "Description"),
                        StartDate = GetDateTime(reader, "StartDate"),
                        EndDate = GetDateTime(reader, "EndDate"),
                        Type = GetNullableString(reader, "Type") ?? string.Empty
                    });
                }
            }

            // Sixth result set - Announcements
            if (await reader.NextResultAsync())
            {
                // Announcements read StartDate and CreatedDate as required dates and EndDate as
                // optional. Title, Message, AnnouncementType and Priority default to empty strings
                // when NULL.
                while (await reader.ReadAsync())
                {
                    dashboard.Announcements.Add(new ParentDashboardAnnouncementDTO
                    {
                        AnnouncementId = GetInt32(reader, "AnnouncementId"),
                        Title = GetNullableString(reader, "Title") ?? string.Empty,
                        Message = GetNullableString(reader, "Message") ?? string.Empty,
                        AnnouncementType = GetNullableString(reader, "AnnouncementType") ?? string.Empty,
                        Priority = GetNullableString(reader, "Priority") ?? string.Empty,
                        StartDate = GetDateTime(reader, "StartDate"),
                        EndDate = GetNullableDateTime(reader, "EndDate"),
                        IsPinned = GetBoolean(reader, "IsPinned"),
                        TargetAudience = GetNullableString(reader, "TargetAudience"),
                        AttachmentPath = GetNullableString(reader, "AttachmentPath"),
                        CreatedDate = GetDateTime(reader, "CreatedDate")
                    });
                }
            }

            // The dashboard is returned even when the first set had no parent row, so a non-null
            // result does not by itself show that the parent was found.
            return dashboard;
        }

        /// <summary>
        /// Lists one parent's pending link requests, mapped with MapParentStudent. The dashboard's
        /// third result set uses the same row shape.
        /// </summary>
        public async Task<List<ParentStudentDTO>> OnlineParentGetPendingStudentRequestsAsync(int parentId)
        {
            var requests = new List<ParentStudentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetPendingStudentRequests";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                requests.Add(MapParentStudent(reader));
            }

            return requests;
        }

        /// <summary>
        /// Takes no parameters and lists every pending registration the procedure returns.
        /// MapOnlineParent reads RegistrationStudentName, RegistrationExpiresDate and StudentCount
        /// only if the procedure includes them.
        /// </summary>
        public async Task<List<OnlineParentDTO>> OnlineParentGetPendingRegistrationsAsync()
        {
            var parents = new List<OnlineParentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetPendingRegistrations";
            command.CommandType = CommandType.StoredProcedure;

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                parents.Add(MapOnlineParent(reader));
            }

            return parents;
        }

        /// <summary>
        /// Admin-side counterpart of OnlineParentGetPendingStudentRequestsAsync. It has no parent
        /// filter, so it returns requests for every parent the procedure includes.
        /// </summary>
        public async Task<List<ParentStudentDTO>> OnlineParentGetPendingStudentRequestsForAdminAsync()
        {
            var requests = new List<ParentStudentDTO>();

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetPendingStudentRequestsForAdmin";
            command.CommandType = CommandType.StoredProcedure;

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                requests.Add(MapParentStudent(reader));
            }

            return requests;
        }

        /// <summary>
        /// Delegates to ExecuteBooleanProcedureAsync. The result is true only when the procedure's
        /// first cell converts to true.
        /// </summary>
        public async Task<bool> OnlineParentApproveAsync(int parentId)
        {
            return await ExecuteBooleanProcedureAsync(
                "asst_OnlineParentApprove",
                "@ParentId",
                parentId);
        }

        /// <summary>
        /// Same single-integer shape as OnlineParentApproveAsync, sharing
        /// ExecuteBooleanProcedureAsync with a different procedure name.
        /// </summary>
        public async Task<bool> OnlineParentRejectAsync(int parentId)
        {
            return await ExecuteBooleanProcedureAsync(
                "asst_OnlineParentReject",
                "@ParentId",
                parentId);
        }

        /// <summary>
        /// Files a link request for the parent. Unlike most writes here, success is judged by
        /// whether the procedure returns any row at all, not by the value in it, so a row holding 0
        /// still yields true.
        /// </summary>
        public async Task<bool> OnlineParentRequestStudentAsync(int parentId, OnlineParentStudentRequestDTO dto)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentRequestStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            AddParameter(command, "@StudentNumber", DbType.String, 50, dto.StudentNumber);
            AddParameter(command, "@Relationship", DbType.String, 50, dto.Relationship);
            AddParameter(command, "@IsPrimary", DbType.Boolean, dto.IsPrimary);
            AddParameter(command, "@CanReceiveSMS", DbType.Boolean, dto.CanReceiveSMS);
            AddParameter(command, "@CanReceiveEmail", DbType.Boolean, dto.CanReceiveEmail);

            // ReadAsync returns false for an empty first result set. The row's contents are never
            // inspected.
            using var reader = await command.ExecuteReaderAsync();
            return await reader.ReadAsync();
        }

        /// <summary>
        /// Approves one pending link, identified by link id, through the shared boolean helper.
        /// </summary>
        public async Task<bool> OnlineParentApproveStudentAsync(int parentStudentId)
        {
            return await ExecuteBooleanProcedureAsync(
                "asst_OnlineParentApproveStudent",
                "@ParentStudentId",
                parentStudentId);
        }

        /// <summary>
        /// Rejects one pending link by link id; it takes no parent id, unlike
        /// OnlineParentCancelStudentRequestAsync.
        /// </summary>
        public async Task<bool> OnlineParentRejectStudentAsync(int parentStudentId)
        {
            return await ExecuteBooleanProcedureAsync(
                "asst_OnlineParentRejectStudent",
                "@ParentStudentId",
                parentStudentId);
        }

        /// <summary>
        /// Uses the same link-id shape as approve and reject; only the procedure called differs.
        /// </summary>
        public async Task<bool> OnlineParentRevokeStudentAsync(int parentStudentId)
        {
            return await ExecuteBooleanProcedureAsync(
                "asst_OnlineParentRevokeStudent",
                "@ParentStudentId",
                parentStudentId);
        }

        /// <summary>
        /// Sends both the parent id and the link id. As in OnlineParentRequestStudentAsync, success
        /// means the procedure returned at least one row.
        /// </summary>
        public async Task<bool> OnlineParentCancelStudentRequestAsync(int parentId, int parentStudentId)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentCancelStudentRequest";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            AddParameter(command, "@ParentStudentId", DbType.Int32, parentStudentId);

            using var reader = await command.ExecuteReaderAsync();
            return await reader.ReadAsync();
        }

        /// <summary>
        /// Stores a hash produced by the caller. Success depends only on a non-NULL first cell; its
        /// value is not converted, so a returned 0 also counts as true, while no row gives false.
        /// </summary>
        public async Task<bool> OnlineParentChangePasswordAsync(int parentId, string passwordHash)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentChangePassword";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            AddParameter(command, "@PasswordHash", DbType.String, 500, passwordHash);

            var result = await command.ExecuteScalarAsync();
            return result != null && result != DBNull.Value;
        }

        /// <summary>
        /// Returns the integer the procedure reports in its first cell, or 0 when it yields
        /// nothing. The method takes no arguments, so any expiry cut-off is decided in the
        /// database.
        /// </summary>
        public async Task<int> OnlineParentExpirePendingAsync()
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentExpirePending";
            command.CommandType = CommandType.StoredProcedure;

            var result = await command.ExecuteScalarAsync();
            return result == null || result == DBNull.Value
                ? 0
                : Convert.ToInt32(result);
        }

        /// <summary>
        /// Shared body for procedures that take one Int32 parameter and answer with a boolean in
        /// the first cell. The parameter name must match the procedure's exactly, since nothing
        /// here checks it. NULL or no row returns false; other values follow Convert.ToBoolean.
        /// </summary>
        private async Task<bool> ExecuteBooleanProcedureAsync(
            string procedureName,
            string parameterName,
            int value)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = procedureName;
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, parameterName, DbType.Int32, value);

            var result = await command.ExecuteScalarAsync();

            if (result == null || result == DBNull.Value)
            {
                return false;
            }

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// Maps profile and pending-registration rows. The base columns are read unconditionally.
        /// RegistrationStudentName, RegistrationExpiresDate and StudentCount are checked with
        /// HasColumn first and become null, null and 0 when a procedure leaves them out; if
        /// StudentCount is present but NULL, the conversion still throws.
        /// </summary>
        private static OnlineParentDTO MapOnlineParent(System.Data.Common.DbDataReader reader)
        {
            return new OnlineParentDTO
            {
                ParentId = GetInt32(reader, "ParentId"),
                ParentNumber = GetNullableString(reader, "ParentNumber") ?? string.Empty,
                ParentName = GetNullableString(reader, "ParentName") ?? string.Empty,
                PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                AlternativePhone = GetNullableString(reader, "AlternativePhone"),
                Email = GetNullableString(reader, "Email"),
                Address = GetNullableString(reader, "Address"),
                NationalId = GetNullableString(reader, "NationalId"),
                Occupation = GetNullableString(reader, "Occupation"),
                Username = GetNullableString(reader, "Username"),
                Status = GetNullableString(reader, "Status"),
                CreatedDate = GetNullableDateTime(reader, "CreatedDate"),
                ModifiedDate = GetNullableDateTime(reader, "ModifiedDate"),
                RegistrationStudentName = HasColumn(reader, "RegistrationStudentName")
                    ? GetNullableString(reader, "RegistrationStudentName")
                    : null,
                RegistrationExpiresDate = HasColumn(reader, "RegistrationExpiresDate")
                    ? GetNullableDateTime(reader, "RegistrationExpiresDate")
                    : null,
                StudentCount = HasColumn(reader, "StudentCount")
                    ? GetInt32(reader, "StudentCount")
                    : 0
            };
        }

        /// <summary>
        /// Lets a registrant check an account by phone number and username; no row gives null. When
        /// the procedure returns NULL for ServerDate, DateTime.Now on this machine is used instead,
        /// so an expiry check against it then relies on the local clock rather than the database's.
        /// </summary>
        public async Task<OnlineParentRegistrationStatusDTO?> OnlineParentGetRegistrationStatusAsync(
            string phoneNumber,
            string username)
        {
            OnlineParentRegistrationStatusDTO? status = null;

            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentGetRegistrationStatus";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@PhoneNumber", DbType.String, 50, phoneNumber);
            AddParameter(command, "@Username", DbType.String, 100, username);

            using var reader = await command.ExecuteReaderAsync();

            if (await reader.ReadAsync())
            {
                status = new OnlineParentRegistrationStatusDTO
                {
                    ParentId = GetInt32(reader, "ParentId"),
                    ParentName = GetNullableString(reader, "ParentName"),
                    PhoneNumber = GetNullableString(reader, "PhoneNumber"),
                    Username = GetNullableString(reader, "Username"),
                    Status = GetNullableString(reader, "Status"),
                    RegistrationStudentName = GetNullableString(reader, "RegistrationStudentName"),
                    RegistrationExpiresDate = GetNullableDateTime(reader, "RegistrationExpiresDate"),
                    ServerDate = GetNullableDateTime(reader, "ServerDate") ?? DateTime.Now
                };
            }

            return status;
        }

        /// <summary>
        /// Scans the current result set's columns in order, comparing names ordinally and ignoring
        /// case, so "studentcount" matches "StudentCount". MapOnlineParent calls it three times per
        /// row, so 100 rows of 15 columns cost up to 4,500 name comparisons.
        /// </summary>
        private static bool HasColumn(System.Data.Common.DbDataReader reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        // ------------------ Helper Methods ------------------

        private static DateTime GetDateTime(System.Data.Common.DbDataReader reader, string columnName)
        {
            // Required-date read. DBNull throws InvalidCastException, so it is used only for
            // columns expected never to be NULL, such as holiday start and end dates.
            return Convert.ToDateTime(reader[columnName]);
        }
        /// <summary>
        /// Sized overload, used for strings. Size sets the declared length sent with the parameter,
        /// and a null value is replaced by DBNull.Value so that SQL receives NULL.
        /// </summary>
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, int size, object? value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Size = size;
            // SqlClient treats a parameter whose Value is null as not supplied, not as NULL, so
            // this substitution is what makes optional fields arrive as SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Unsized overload, used for integers, booleans and some strings. It assigns the value as
        /// given without replacing null, so callers that want SQL NULL pass DBNull.Value
        /// themselves, as the dashboard and student-resolve calls do.
        /// </summary>
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, object? value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Resolves one student for one parent, optionally narrowed by academic year and term, into
        /// a single row that combines link, parent and term status fields.
        /// </summary>
        public async Task<ParentStudentAuthorizationDTO?> OnlineParentResolveStudentAsync(
    int parentId,
    string studentNumber,
    string? academicYear = null,
    string? term = null)
        {
            using var connection = new SqlConnection(_context.Database.GetConnectionString());
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "asst_OnlineParentResolveStudent";
            command.CommandType = CommandType.StoredProcedure;

            AddParameter(command, "@ParentId", DbType.Int32, parentId);
            // No size is given here, so the provider infers the length from the string value
            // instead of using the 50 that other methods set for student numbers.
            AddParameter(command, "@StudentNumber", DbType.String, studentNumber);
            // Blank filters become DBNull.Value, but non-blank values are sent untrimmed, unlike
            // in the dashboard, so " Term 1 " arrives with its spaces.
            AddParameter(
                command,
                "@AcademicYear",
                DbType.String,
                string.IsNullOrWhiteSpace(academicYear) ? DBNull.Value : academicYear);
            AddParameter(
                command,
                "@Term",
                DbType.String,
                string.IsNullOrWhiteSpace(term) ? DBNull.Value : term);

            using var reader = await command.ExecuteReaderAsync();

            // If the procedure returns no row, the method returns null; otherwise only the first
            // row is read.
            if (!await reader.ReadAsync())
                return null;

            // ParentId, ParentStudentId, StudentId and StudentTermId are required integers here,
            // so a NULL in any of them throws InvalidCastException instead of mapping.
            // AcademicYear and Term fall back to empty strings.
            return new ParentStudentAuthorizationDTO
            {
                ParentId = GetInt32(reader, "ParentId"),
                ParentStudentId = GetInt32(reader, "ParentStudentId"),
                StudentNumber = GetNullableString(reader, "StudentNumber") ?? string.Empty,
                StudentId = GetInt32(reader, "StudentId"),
                StudentTermId = GetInt32(reader, "StudentTermId"),
                AcademicYear = GetNullableString(reader, "AcademicYear") ?? string.Empty,
                Term = GetNullableString(reader, "Term") ?? string.Empty,
                Class = GetNullableString(reader, "Class"),
                Stream = GetNullableString(reader, "Stream"),
                Section = GetNullableString(reader, "Section"),
                Category = GetNullableString(reader, "Category"),
                ParentStatus = GetNullableString(reader, "ParentStatus"),
                LinkStatus = GetNullableString(reader, "LinkStatus"),
                StudentStatus = GetNullableString(reader, "StudentStatus"),
                StudentTermStatus = GetNullableString(reader, "StudentTermStatus")
            };
        }
    }
}
