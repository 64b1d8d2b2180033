/*
 * Reads and writes user accounts through SQL Server stored procedures. Result rows are mapped to
 * UserDTO or LoginResponseDTO, and DTO fields are sent as typed parameters. Each public method
 * takes the connection string from the injected context, opens its own SqlConnection, runs at most
 * one procedure and disposes everything before returning, so nothing is held between calls.
 * Passwords are hashed with BCrypt in CreateUserAsync and checked against the stored hash in
 * LoginAsync. Errors inside a method are rethrown as a plain Exception whose message names the
 * procedure and carries the original message.
 */
using BCrypt.Net;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Microsoft.Data.SqlClient;
using LanvoVik.Data;
using LanvoVik.DTOs.Users;

namespace LanvoVik.Repositories.Admin
{
    /// <summary>
    /// Implements IUserRepository with raw ADO.NET calls rather than EF queries; the context serves
    /// only to look up the connection string.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Used only as the source of the connection string; no method here uses its own connection
        /// or change tracker.
        /// </summary>
        private readonly SchoolDbContext _context;

        /// <summary>
        /// Only stores the context; no connection is opened until a method runs.
        /// </summary>
        public UserRepository(SchoolDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns every row usp_GetUsers yields for the filter, in the procedure's order, or an
        /// empty list when nothing matches. Filter fields left null are sent as SQL NULL, so the
        /// procedure decides whether a NULL narrows or widens the search.
        /// </summary>
        public async Task<List<UserDTO>> GetUsersAsync(UserFilterDTO filter)
        {
            var users = new List<UserDTO>();

            try
            {
                // A fresh connection is built from the context's connection string. The using
                // block closes and disposes it even when reading throws.
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetUsers";
                        command.CommandType = CommandType.StoredProcedure;

                        // @UserId here and @IsActive below are always sent as NULL. Only
                        // department, role, status and search term come from the filter, so active
                        // state cannot be filtered through UserFilterDTO.
                        AddParameter(command, "@UserId", DbType.Int32, null);
                        AddParameter(command, "@DepartmentId", DbType.Int32, filter.DepartmentId);
                        AddParameter(command, "@RoleId", DbType.Int32, filter.RoleId);
                        // String parameters go through the sized overload: Status is declared with
                        // length 20 and SearchTerm with 200. A null filter value becomes DBNull.
                        AddParameter(command, "@Status", DbType.String, 20, filter.Status);
                        AddParameter(command, "@SearchTerm", DbType.String, 200, filter.SearchTerm);
                        AddParameter(command, "@IsActive", DbType.Boolean, null);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Columns are read by position, so the procedure must return them
                                // in this order, from 0 UserId to 21 ExpiryDate. Columns 0, 5, 9
                                // and 19 are read without a NULL check, so a NULL in any of them
                                // throws. Elsewhere, NULL names become empty strings, NULL
                                // department or role names become "Unknown", a NULL status becomes
                                // "PENDING" and a NULL IsActive becomes true.
                                users.Add(new UserDTO
                                {
                                    UserId = reader.GetInt32(0),
                                    Username = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    FullName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Email = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Telephone = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DepartmentId = reader.GetInt32(5),
                                    DepartmentName = reader.IsDBNull(6) ? "Unknown" : reader.GetString(6),
                                    SectionId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7),
                                    SectionName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                    RoleId = reader.GetInt32(9),
                                    RoleName = reader.IsDBNull(10) ? "Unknown" : reader.GetString(10),
                                    Status = reader.IsDBNull(11) ? "PENDING" : reader.GetString(11),
                                    IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12),
                                    SubjectCode = reader.IsDBNull(13) ? null : reader.GetString(13),
                                    AcademicYear = reader.IsDBNull(14) ? null : reader.GetString(14),
                                    Term = reader.IsDBNull(15) ? null : reader.GetString(15),
                                    Class = reader.IsDBNull(16) ? null : reader.GetString(16),
                                    Stream = reader.IsDBNull(17) ? null : reader.GetString(17),
                                    LastLogin = reader.IsDBNull(18) ? (DateTime?)null : reader.GetDateTime(18),
                                    CreatedAt = reader.GetDateTime(19),
                                    UpdatedAt = reader.IsDBNull(20) ? (DateTime?)null : reader.GetDateTime(20),
                                    ExpiryDate = reader.IsDBNull(21) ? (DateTime?)null : reader.GetDateTime(21)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error, including a NULL in an unchecked column, is wrapped in a new
                // Exception. Only the original message is kept, prefixed with "Error executing
                // usp_GetUsers: ".
                throw new Exception("Error executing usp_GetUsers: " + ex.Message);
            }

            // Reached only after the reader is exhausted; the list may be empty but is never null.
            return users;
        }

        /// <summary>
        /// Looks up one user by id and returns null when usp_GetUserById yields no row. The column
        /// layout and NULL defaults match GetUsersAsync.
        /// </summary>
        public async Task<UserDTO?> GetUserByIdAsync(int id)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetUserById";
                        command.CommandType = CommandType.StoredProcedure;

                        // The id is passed as given; a zero or negative id is not rejected here,
                        // and the result depends on what the procedure returns for it.
                        AddParameter(command, "@UserId", DbType.Int32, id);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            // An if, not a loop: only the first row is mapped and any further rows
                            // are ignored.
                            if (await reader.ReadAsync())
                            {
                                // Returning from inside the using blocks still disposes the
                                // reader, the command and the connection.
                                return new UserDTO
                                {
                                    UserId = reader.GetInt32(0),
                                    Username = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    FullName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Email = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Telephone = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DepartmentId = reader.GetInt32(5),
                                    DepartmentName = reader.IsDBNull(6) ? "Unknown" : reader.GetString(6),
                                    SectionId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7),
                                    SectionName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                    RoleId = reader.GetInt32(9),
                                    RoleName = reader.IsDBNull(10) ? "Unknown" : reader.GetString(10),
                                    Status = reader.IsDBNull(11) ? "PENDING" : reader.GetString(11),
                                    IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12),
                                    SubjectCode = reader.IsDBNull(13) ? null : reader.GetString(13),
                                    AcademicYear = reader.IsDBNull(14) ? null : reader.GetString(14),
                                    Term = reader.IsDBNull(15) ? null : reader.GetString(15),
                                    Class = reader.IsDBNull(16) ? null : reader.GetString(16),
                                    Stream = reader.IsDBNull(17) ? null : reader.GetString(17),
                                    LastLogin = reader.IsDBNull(18) ? (DateTime?)null : reader.GetDateTime(18),
                                    CreatedAt = reader.GetDateTime(19),
                                    UpdatedAt = reader.IsDBNull(20) ? (DateTime?)null : reader.GetDateTime(20),
                                    ExpiryDate = reader.IsDBNull(21) ? (DateTime?)null : reader.GetDateTime(21)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_GetUserById: " + ex.Message);
            }

            // Reached only when the reader produced no row.
            return null;
        }

        /// <summary>
        /// Looks up one user through usp_GetUserByUsername and returns null when no row comes back.
        /// </summary>
        public async Task<UserDTO?> GetUserByUsernameAsync(string username)
        {
            try
            {
                var connectionString = _context.Database.GetConnectionString();
                // A missing connection string gets its own message instead of failing later inside
                // SqlConnection. The catch below then wraps it like every other error.
                if (string.IsNullOrEmpty(connectionString))
                {
                    throw new Exception("Connection string is null or empty");
                }

                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();

                    // The command is constructed directly as a SqlCommand bound to the open
                    // connection, rather than through CreateCommand.
                    using (var command = new SqlCommand("usp_GetUserByUsername", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // AddWithValue infers the SQL type from the value. Unlike AddParameter, it
                        // does not turn a null username into DBNull.
                        command.Parameters.AddWithValue("@Username", username);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                // This procedure's columns differ from usp_GetUsers: position 18
                                // is skipped, and LastLogin, CreatedAt, UpdatedAt and ExpiryDate
                                // sit at 19 to 22. Username, FullName, DepartmentName, RoleName,
                                // Status and IsActive are read without NULL checks. A NULL in any
                                // of them throws instead of taking the defaults GetUsersAsync
                                // uses.
                                return new UserDTO
                                {
                                    UserId = reader.GetInt32(0),
                                    Username = reader.GetString(1),
                                    FullName = reader.GetString(2),
                                    Email = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Telephone = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DepartmentId = reader.GetInt32(5),
                                    DepartmentName = reader.GetString(6),
                                    SectionId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7),
                                    SectionName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                    RoleId = reader.GetInt32(9),
                                    RoleName = reader.GetString(10),
                                    Status = reader.GetString(11),
                                    IsActive = reader.GetBoolean(12),
                                    SubjectCode = reader.IsDBNull(13) ? null : reader.GetString(13),
                                    AcademicYear = reader.IsDBNull(14) ? null : reader.GetString(14),
                                    Term = reader.IsDBNull(15) ? null : reader.GetString(15),
                                    Class = reader.IsDBNull(16) ? null : reader.GetString(16),
                                    Stream = reader.IsDBNull(17) ? null : reader.GetString(17),
                                    LastLogin = reader.IsDBNull(19) ? (DateTime?)null : reader.GetDateTime(19),
                                    CreatedAt = reader.GetDateTime(20),
                                    UpdatedAt = reader.IsDBNull(21) ? (DateTime?)null : reader.GetDateTime(21),
                                    ExpiryDate = reader.IsDBNull(22) ? (DateTime?)null : reader.GetDateTime(22)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps the error with the procedure name; only the original message text is
                // carried over.
                throw new Exception("Error executing usp_GetUserByUsername: " + ex.Message);
            }

            // Reached only when no row matched the username.
            return null;
        }

        /// <summary>
        /// Looks up one user through usp_GetUserByEmail and returns null when there is no match.
        /// </summary>
        public async Task<UserDTO?> GetUserByEmailAsync(string email)
        {
            try
            {
                // A null, empty or whitespace-only email returns null before any connection is
                // opened, the same result as an unknown address.
                if (string.IsNullOrWhiteSpace(email))
                {
                    return null;
                }

                // Same connection-string check as in GetUserByUsernameAsync, with the same wrapped
                // message when it fails.
                var connectionString = _context.Database.GetConnectionString();
                if (string.IsNullOrEmpty(connectionString))
                {
                    throw new Exception("Connection string is null or empty");
                }

                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();

                    using (var command = new SqlCommand("usp_GetUserByEmail", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The email is sent exactly as given, with no trimming or case folding, so
                        // any matching rules belong to the procedure.
                        command.Parameters.AddWithValue("@Email", email);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                // Uses the same 23-column layout as usp_GetUserByUsername, with
                                // position 18 skipped and the dates at 19 to 22. NULL names,
                                // status and IsActive get the GetUsersAsync defaults.
                                return new UserDTO
                                {
                                    UserId = reader.GetInt32(0),
                                    Username = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    FullName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Email = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Telephone = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DepartmentId = reader.GetInt32(5),
                                    DepartmentName = reader.IsDBNull(6) ? "Unknown" : reader.GetString(6),
                                    SectionId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7),
                                    SectionName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                    RoleId = reader.GetInt32(9),
                                    RoleName = reader.IsDBNull(10) ? "Unknown" : reader.GetString(10),
                                    Status = reader.IsDBNull(11) ? "PENDING" : reader.GetString(11),
                                    IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12),
                                    SubjectCode = reader.IsDBNull(13) ? null : reader.GetString(13),
                                    AcademicYear = reader.IsDBNull(14) ? null : reader.GetString(14),
                                    Term = reader.IsDBNull(15) ? null : reader.GetString(15),
                                    Class = reader.IsDBNull(16) ? null : reader.GetString(16),
                                    Stream = reader.IsDBNull(17) ? null : reader.GetString(17),
                                    LastLogin = reader.IsDBNull(19) ? (DateTime?)null : reader.GetDateTime(19),
                                    CreatedAt = reader.GetDateTime(20),
                                    UpdatedAt = reader.IsDBNull(21) ? (DateTime?)null : reader.GetDateTime(21),
                                    ExpiryDate = reader.IsDBNull(22) ? (DateTime?)null : reader.GetDateTime(22)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_GetUserByEmail: " + ex.Message);
            }

            return null;
        }

        public async Task<bool> CreateUserAsync(CreateUserDTO dto)
        {
            try
            {
                // BCrypt draws a random salt on each call, so the same password hashes differently
                // each time. Only the hash is sent, never dto.Password. Hashing happens before the
                // connection opens, so its cost is not paid while holding a connection.
                string passwordHash = BCrypt.Net.BCrypt.HashPassword(dto.Password);

                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_CreateUser";
                        command.CommandType = CommandType.StoredProcedure;

                        // Output Parameters
                        var userIdParam = command.CreateParameter();
                        userIdParam.ParameterName = "@UserId";
                        userIdParam.DbType = DbType.Int32;
                        // The procedure writes the new id into this parameter; it is read only
                        // after ExecuteNonQueryAsync has finished.
                        userIdParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(userIdParam);

                        var errorParam = command.CreateParameter();
                        errorParam.ParameterName = "@ErrorMessage";
                        errorParam.DbType = DbType.String;
                        // An output string parameter needs a Size so the provider can reserve room
                        // for the returned text; 200 caps the message length.
                        errorParam.Size = 200;
                        errorParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(errorParam);

                        // Input Parameters
                        AddParameter(command, "@Username", DbType.String, 100, dto.Username);
                        // A null FullName falls back to the username, so the procedure gets a name
                        // whenever Username is set.
                        AddParameter(command, "@FullName", DbType.String, 200, dto.FullName ?? dto.Username);
                        // Sized 500, well above the 60-character strings BCrypt produces.
                        AddParameter(command, "@PasswordHash", DbType.String, 500, passwordHash);
                        AddParameter(command, "@Email", DbType.String, 200, dto.Email);
                        AddParameter(command, "@Telephone", DbType.String, 50, dto.Telephone);
                        // Integer parameters use the sizeless overload; any that is null is sent
                        // as SQL NULL.
                        AddParameter(command, "@DepartmentId", DbType.Int32, dto.DepartmentId);
                        AddParameter(command, "@SectionId", DbType.Int32, dto.SectionId);
                        AddParameter(command, "@RoleId", DbType.Int32, dto.RoleId);
                        AddParameter(command, "@SubjectCode", DbType.String, 50, dto.SubjectCode);
                        AddParameter(command, "@AcademicYear", DbType.String, 20, dto.AcademicYear);
                        AddParameter(command, "@Term", DbType.String, 50, dto.Term);
                        AddParameter(command, "@Class", DbType.String, 50, dto.Class);
                        AddParameter(command, "@Stream", DbType.String, 50, dto.Stream);
                        // Fixed at 7 for every call; CreateUserDTO carries no value that could
                        // change it.
                        AddParameter(command, "@ExpiryDays", DbType.Int32, 7);

                        // Output parameter values are readable once this returns, because no
                        // reader is left open on the command.
                        await command.ExecuteNonQueryAsync();

                        // Both DBNull and null count as "no error", and the empty-string check
                        // below treats an empty message the same way.
                        if (errorParam.Value != DBNull.Value && errorParam.Value != null)
                        {
                            var error = Convert.ToString(errorParam.Value);
                            // Example: if the procedure sets @ErrorMessage to "Username exists",
                            // that text is thrown here. The catch below turns it into "Error
                            // creating user: Username exists".
                            if (!string.IsNullOrEmpty(error))
                                throw new Exception(error);
                        }

                        // Example: @UserId 42 gives true, 0 or a negative value gives false, and
                        // DBNull (left unset by the procedure) falls through to false.
                        if (userIdParam.Value != DBNull.Value && userIdParam.Value != null)
                        {
                            int newId = Convert.ToInt32(userIdParam.Value);
                            return newId > 0;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also wraps the exceptions thrown inside the try, including the
                // @ErrorMessage one, so callers always see the "Error creating user: " prefix.
                throw new Exception("Error creating user: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends every editable field to usp_UpdateUser and reads one scalar back, returning true
        /// when it is positive. Null DTO fields go as SQL NULL, so the procedure decides whether
        /// NULL clears a value or keeps it.
        /// </summary>
        public async Task<bool> UpdateUserAsync(UpdateUserDTO dto)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_UpdateUser";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@UserId", DbType.Int32, dto.UserId);
                        AddParameter(command, "@FullName", DbType.String, 200, dto.FullName);
                        AddParameter(command, "@Email", DbType.String, 200, dto.Email);
                        AddParameter(command, "@Telephone", DbType.String, 50, dto.Telephone);
                        AddParameter(command, "@DepartmentId", DbType.Int32, dto.DepartmentId);
                        AddParameter(command, "@RoleId", DbType.Int32, dto.RoleId);
                        AddParameter(command, "@Status", DbType.String, 20, dto.Status);
                        AddParameter(command, "@SubjectCode", DbType.String, 20, dto.SubjectCode);
                        AddParameter(command, "@AcademicYear", DbType.String, 20, dto.AcademicYear);
                        AddParameter(command, "@Term", DbType.String, 20, dto.Term);
                        AddParameter(command, "@Class", DbType.String, 20, dto.Class);
                        AddParameter(command, "@Stream", DbType.String, 20, dto.Stream);

                        // ExecuteScalarAsync yields the first column of the first row, or null
                        // when the procedure returns no rows.
                        var result = await command.ExecuteScalarAsync();
                        // Example: a scalar of 1 gives true, 0 gives false, and no row gives null
                        // and so false. A DBNull scalar makes Convert.ToInt32 throw
                        // InvalidCastException, which surfaces through the catch.
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_UpdateUser: " + ex.Message);
            }
        }

        /// <summary>
        /// Calls usp_DeleteUser for the id. Uses the same scalar rule as UpdateUserAsync: true only
        /// for a positive returned value, false for zero, negative or no row.
        /// </summary>
        public async Task<bool> DeleteUserAsync(int id)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_DeleteUser";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@UserId", DbType.Int32, id);

                        // Whatever the procedure does to the row, this method sees only the first
                        // value it returns.
                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_DeleteUser: " + ex.Message);
            }
        }

        /// <summary>
        /// Passes the id and the subject, year, term, class and stream values to usp_ApproveUser,
        /// returning true when the scalar is positive. No status is sent, so any status change
        /// happens inside the procedure.
        /// </summary>
        public async Task<bool> ApproveUserAsync(ApproveUserDTO dto)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_ApproveUser";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@UserId", DbType.Int32, dto.UserId);
                        AddParameter(command, "@SubjectCode", DbType.String, 20, dto.SubjectCode);
                        AddParameter(command, "@AcademicYear", DbType.String, 20, dto.AcademicYear);
                        AddParameter(command, "@Term", DbType.String, 20, dto.Term);
                        AddParameter(command, "@Class", DbType.String, 20, dto.Class);
                        AddParameter(command, "@Stream", DbType.String, 20, dto.Stream);

                        // Same scalar handling as UpdateUserAsync: null gives false, and DBNull
                        // fails the conversion and is wrapped.
                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_ApproveUser: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the account through usp_LoginUser and checks the password against the stored
        /// BCrypt hash. Returns null both for an unknown username and for a wrong password, so
        /// callers cannot tell the two apart from the result.
        /// </summary>
        public async Task<LoginResponseDTO?> LoginAsync(string username, string password)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_LoginUser";
                        command.CommandType = CommandType.StoredProcedure;

                        // Only the username goes to the database; the password is checked in
                        // memory below.
                        AddParameter(command, "@Username", DbType.String, 100, username);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                // Column 18 holds the hash in this result set, which is why
                                // LastLogin and the later columns are read from 19 on. A NULL hash
                                // becomes an empty string before the check.
                                var storedHash = reader.IsDBNull(18) ? string.Empty : reader.GetString(18);

                                // Verify takes the salt and cost stored inside the hash, hashes
                                // the given password with them and compares the results. Enhanced
                                // entropy is off here. A mismatch returns null without an error.
                                if (!BCrypt.Net.BCrypt.Verify(password, storedHash, false, HashType.SHA384))
                                {
                                    return null;
                                }

                                // Column 18 is not mapped into the response. Username, FullName,
                                // DepartmentName, RoleName, Status and IsActive are read without
                                // NULL checks, so a NULL there throws and is reported as a
                                // usp_LoginUser error.
                                return new LoginResponseDTO
                                {
                                    UserId = reader.GetInt32(0),
                                    Username = reader.GetString(1),
                                    FullName = reader.GetString(2),
                                    Email = reader.IsDBNull(3) ? null : reader.GetString(3),
                                    Telephone = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    DepartmentId = reader.GetInt32(5),
                                    DepartmentName = reader.GetString(6),
                                    SectionId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7),
                                    SectionName = reader.IsDBNull(8) ? null : reader.GetString(8),
                                    RoleId = reader.GetInt32(9),
                                    RoleName = reader.GetString(10),
                                    Status = reader.GetString(11),
                                    IsActive = reader.GetBoolean(12),
                                    SubjectCode = reader.IsDBNull(13) ? null : reader.GetString(13),
                                    AcademicYear = reader.IsDBNull(14) ? null : reader.GetString(14),
                                    Term = reader.IsDBNull(15) ? null : reader.GetString(15),
                                    Class = reader.IsDBNull(16) ? null : reader.GetString(16),
                                    Stream = reader.IsDBNull(17) ? null : reader.GetString(17),
                                    LastLogin = reader.IsDBNull(19) ? (DateTime?)null : reader.GetDateTime(19),
                                    CreatedAt = reader.GetDateTime(20),
                                    UpdatedAt = reader.IsDBNull(21) ? (DateTime?)null : reader.GetDateTime(21),
                                    ExpiryDate = reader.IsDBNull(22) ? (DateTime?)null : reader.GetDateTime(22)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the password check or from the mapping are wrapped here too, so a
                // login error and a database error share the same message prefix.
                throw new Exception("Error executing usp_LoginUser: " + ex.Message);
            }
            // Reached when no row matched the username.
            return null;
        }

        /// <summary>
        /// Calls usp_UpdateUserLogin and returns true when the scalar is positive. LoginAsync does
        /// not call this, so a successful login is recorded only if the caller makes this call as
        /// well.
        /// </summary>
        public async Task<bool> UpdateLastLoginAsync(int userId)
        {
            try
            {
                using (var connection = new SqlConnection(_context.Database.GetConnectionString()))
                {
                    await connection.OpenAsync();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_UpdateUserLogin";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@UserId", DbType.Int32, userId);

                        // Same scalar rule as the other update methods: positive gives true, zero
                        // or no row gives false.
                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing usp_UpdateUserLogin: " + ex.Message);
            }
        }
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, int size, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            // For string inputs, Size bounds the declared length, and SqlClient truncates a longer
            // value to this many characters.
            param.Size = size;
            // A parameter whose Value is null would be treated as not supplied; DBNull sends an
            // explicit SQL NULL instead.
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Adds an input parameter with no size. A null value is sent as DBNull so the procedure
        /// receives SQL NULL.
        /// </summary>
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            // No Size is set, which suits the fixed-size Int32 and Boolean parameters this
            // overload receives in this class.
            param.DbType = type;
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }
    }
}
