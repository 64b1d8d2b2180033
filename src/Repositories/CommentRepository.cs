/*
 * Reads and writes report-card comment data through ADO.NET commands on the connection taken from
 * the injected SchoolDbContext. That data is descriptors keyed by academic year, term, class and
 * comment type, the comment texts under each descriptor with their mark ranges, and the comment
 * types themselves. Most methods call stored procedures, while soft deletes, comment-type lookups
 * and existence checks send inline SQL. Each method opens the shared connection if needed, builds
 * one command through the private parameter helpers and maps result columns by position into DTOs.
 * The by-id descriptor lookup, the bulk update and delete methods and the range validation reuse
 * the single-item methods rather than querying on their own. Every failure is rethrown as a plain
 * Exception whose message puts the operation name in front of the inner message, so nested calls
 * stack those prefixes.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Comment;
using LanvoVik.DTOs.Admin;
using System.Data;
using System.Data.Common;
using System.Text.Json;

namespace LanvoVik.Repositories
{
    /// <summary>
    /// Implements ICommentRepository with raw DbCommand objects rather than EF queries, so nothing
    /// here is change-tracked by the context and every result is mapped into DTOs by hand.
    /// </summary>
    public class CommentRepository : ICommentRepository
    {
        /// <summary>
        /// Only its database connection is used. The connection opened by these methods stays with
        /// the context rather than being closed per call, so the context's lifetime bounds every
        /// command issued here.
        /// </summary>
        private readonly SchoolDbContext _context;

        /// <summary>
        /// Stores the context only; no connection is opened until a method runs a command.
        /// </summary>
        public CommentRepository(SchoolDbContext context)
        {
            _context = context;
        }

        #region Comment Descriptor Management

        /// <summary>
        /// Returns every descriptor row the procedure yields for the filter, in the procedure's
        /// order. A null filter, or any null property on it, sends DBNull for that parameter; for
        /// example, a filter with only Term set passes the term and three DBNulls. This method does
        /// not load the descriptors' texts.
        /// </summary>
        public async Task<List<CommentDescriptorDTO>> GetCommentDescriptorsAsync(CommentFilterDTO filter = null)
        {
            var descriptors = new List<CommentDescriptorDTO>();

            try
            {
                // The connection belongs to the context and is shared by every method. It is
                // opened only when not already open and is left open afterwards, so later calls
                // reuse it.
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentDescriptors";
                command.CommandType = CommandType.StoredProcedure;

                // Add filter parameters
                AddParameter(command, "@AcademicYear", DbType.Int32, filter?.AcademicYear);
                // The 50 becomes the parameter's declared Size, because the helper sets Size only
                // when the value is above zero.
                AddParameter(command, "@Term", DbType.String, 50, filter?.Term);
                AddParameter(command, "@Class", DbType.String, 50, filter?.Class);
                AddParameter(command, "@CommentType", DbType.String, 50, filter?.CommentType);

                // Reader and command are disposed when the method scope ends, after all rows have
                // been read.
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // Columns are read by position, so the procedure must return id, year, term,
                    // class, type, active flag, created date and modified date in that order.
                    // Nullable text columns become empty strings, but a NULL in id, year, IsActive
                    // or CreatedDate makes the Get call throw, which fails the whole list.
                    var descriptor = new CommentDescriptorDTO
                    {
                        CommentDescriptorId = reader.GetInt32(0),
                        AcademicYear = reader.GetInt32(1),
                        Term = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                        Class = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                        CommentType = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                        IsActive = reader.GetBoolean(5),
                        CreatedDate = reader.GetDateTime(6),
                        ModifiedDate = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                    };

                    descriptors.Add(descriptor);
                }
            }
            catch (Exception ex)
            {
                // Callers get the message text only, with a prefix; the original exception object
                // and its type are not attached.
                throw new Exception($"Error getting comment descriptors: {ex.Message}");
            }

            // An empty result set yields an empty list, never null.
            return descriptors;
        }

        /// <summary>
        /// Returns the first row only, or null when the procedure returns none. A found descriptor
        /// also gets its texts loaded through GetCommentTextsByDescriptorAsync, so one call issues
        /// two commands.
        /// </summary>
        public async Task<CommentDescriptorDTO?> GetCommentDescriptorByIdAsync(int commentDescriptorId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentDescriptorById";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentDescriptorId", DbType.Int32, commentDescriptorId);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    // Texts starts as an empty list and is then replaced by the loaded list. That
                    // second command runs on the same connection while this reader is still open,
                    // since the reader is disposed only when the method returns.
                    var descriptor = new CommentDescriptorDTO
                    {
                        CommentDescriptorId = reader.GetInt32(0),
                        AcademicYear = reader.GetInt32(1),
                        Term = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                        Class = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                        CommentType = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                        IsActive = reader.GetBoolean(5),
                        CreatedDate = reader.GetDateTime(6),
                        ModifiedDate = reader.IsDBNull(7) ? null : reader.GetDateTime(7),
                        Texts = new List<CommentTextDTO>()
                    };

                    // Get associated texts
                    descriptor.Texts = await GetCommentTextsByDescriptorAsync(commentDescriptorId);

                    return descriptor;
                }
            }
            catch (Exception ex)
            {
                // A failure in the nested text lookup is wrapped twice, giving a message such as
                // 'Error getting comment descriptor by ID: Error getting comment texts: ...'.
                throw new Exception($"Error getting comment descriptor by ID: {ex.Message}");
            }

            // Reached only when the reader returned no row; exceptions never fall through to here.
            return null;
        }

        /// <summary>
        /// Returns the first column of the first row from the insert procedure as an int.
        /// Convert.ToInt32 turns a null result (no rows) into 0 and throws on DBNull, which the
        /// catch then wraps. The descriptor's id, dates and Texts are not sent.
        /// </summary>
        public async Task<int> InsertCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_InsertCommentDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@AcademicYear", DbType.Int32, commentDescriptor.AcademicYear);
                AddParameter(command, "@Term", DbType.String, 50, commentDescriptor.Term);
                AddParameter(command, "@Class", DbType.String, 50, commentDescriptor.Class);
                AddParameter(command, "@CommentType", DbType.String, 50, commentDescriptor.CommentType);
                AddParameter(command, "@IsActive", DbType.Boolean, commentDescriptor.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting comment descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends every editable field, so the caller must supply the full descriptor, not just the
        /// changed fields; a null Term, Class or CommentType goes out as DBNull. Returns true when
        /// the scalar converts to a number above zero, and a null result converts to 0 and gives
        /// false.
        /// </summary>
        public async Task<bool> UpdateCommentDescriptorAsync(CommentDescriptorDTO commentDescriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_UpdateCommentDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentDescriptorId", DbType.Int32, commentDescriptor.CommentDescriptorId);
                AddParameter(command, "@AcademicYear", DbType.Int32, commentDescriptor.AcademicYear);
                AddParameter(command, "@Term", DbType.String, 50, commentDescriptor.Term);
                AddParameter(command, "@Class", DbType.String, 50, commentDescriptor.Class);
                AddParameter(command, "@CommentType", DbType.String, 50, commentDescriptor.CommentType);
                AddParameter(command, "@IsActive", DbType.Boolean, commentDescriptor.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating comment descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Soft delete, the default, clears IsActive with inline SQL, while softDelete false calls
        /// the hard-delete procedure instead. The two paths report success differently: the first
        /// by rows affected, the second by the scalar the procedure returns.
        /// </summary>
        public async Task<bool> DeleteCommentDescriptorAsync(int commentDescriptorId, bool softDelete = true)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                if (softDelete)
                {
                    // Soft delete - just mark as inactive
                    using var softCommand = connection.CreateCommand();
                    // The WHERE matches on id only. Soft-deleting an already inactive row still
                    // affects one row, returns true again and refreshes ModifiedDate, while an
                    // unknown id affects none and returns false.
                    softCommand.CommandText = @"UPDATE [dbo].[asst_CommentDescriptor] 
                                              SET IsActive = 0, ModifiedDate = GETDATE() 
                                              WHERE CommentDescriptorId = @CommentDescriptorId";

                    var param = softCommand.CreateParameter();
                    param.ParameterName = "@CommentDescriptorId";
                    param.DbType = DbType.Int32;
                    param.Value = commentDescriptorId;
                    softCommand.Parameters.Add(param);

                    var affected = await softCommand.ExecuteNonQueryAsync();
                    return affected > 0;
                }
                else
                {
                    // Hard delete
                    using var command = connection.CreateCommand();
                    command.CommandText = "asstsp_DeleteCommentDescriptor";
                    command.CommandType = CommandType.StoredProcedure;

                    AddParameter(command, "@CommentDescriptorId", DbType.Int32, commentDescriptorId);

                    // A null scalar (no rows) gives false before Convert runs, and a scalar of 0
                    // also gives false.
                    var result = await command.ExecuteScalarAsync();
                    return result != null && Convert.ToInt32(result) > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting comment descriptor: {ex.Message}");
            }
        }

        #endregion

        #region Comment Text Management

        /// <summary>
        /// Lists the texts the procedure returns for one descriptor, in its row order, or an empty
        /// list. NULL MinMark or MaxMark columns become 0, so a text with both bounds NULL reads
        /// back as the range 0-0.
        /// </summary>
        public async Task<List<CommentTextDTO>> GetCommentTextsByDescriptorAsync(int commentDescriptorId)
        {
            var texts = new List<CommentTextDTO>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentTextsByDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentDescriptorId", DbType.Int32, commentDescriptorId);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var commentText = new CommentTextDTO
                    {
                        CommentTextId = reader.GetInt32(0),
                        CommentDescriptorId = reader.GetInt32(1),
                        CommentText = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                        MinMark = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3),
                        MaxMark = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4),
                        IsActive = reader.GetBoolean(5),
                        CreatedDate = reader.GetDateTime(6),
                        ModifiedDate = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                    };

                    texts.Add(commentText);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment texts: {ex.Message}");
            }

            return texts;
        }

        /// <summary>
        /// Looks up one text by id through a procedure whose name omits 'Text', and returns null
        /// when it yields no row. Columns are mapped the same way as in the descriptor-wide text
        /// list.
        /// </summary>
        public async Task<CommentTextDTO?> GetCommentTextByIdAsync(int commentTextId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentById";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentTextId", DbType.Int32, commentTextId);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return new CommentTextDTO
                    {
                        CommentTextId = reader.GetInt32(0),
                        CommentDescriptorId = reader.GetInt32(1),
                        CommentText = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                        MinMark = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3),
                        MaxMark = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4),
                        IsActive = reader.GetBoolean(5),
                        CreatedDate = reader.GetDateTime(6),
                        ModifiedDate = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment text by ID: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Returns the insert procedure's scalar converted to int, with the same null and DBNull
        /// behaviour as the descriptor insert.
        /// </summary>
        public async Task<int> InsertCommentTextAsync(CommentTextDTO commentText)
        {
            // Validation runs before any connection work, and the catch below also catches its
            // exceptions, so a blank text surfaces as 'Error inserting comment text: Comment text
            // is required'. A descriptor id of 0 or below is rejected the same way.
            try
            {
                // Validate input
                if (commentText.CommentDescriptorId <= 0)
                    throw new Exception("Comment Descriptor ID is required");

                // IsNullOrWhiteSpace rejects null, empty and all-space text such as '   '.
                if (string.IsNullOrWhiteSpace(commentText.CommentText))
                    throw new Exception("Comment text is required");

                // Equal bounds are rejected too: MinMark 50 with MaxMark 50 fails, while 50 with
                // 50.01 passes. Neither bound is compared with any fixed scale, so negative marks
                // are accepted.
                if (commentText.MinMark >= commentText.MaxMark)
                    throw new Exception("Minimum mark must be less than maximum mark");

                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_InsertCommentText";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentDescriptorId", DbType.Int32, commentText.CommentDescriptorId);
                // Size int.MaxValue is declared for the text here, whereas the update path
                // declares 500.
                AddParameter(command, "@CommentText", DbType.String, int.MaxValue, commentText.CommentText);
                // Marks go through the decimal helper, which declares precision 18 and scale 2.
                AddDecimalParameter(command, "@MinMark", commentText.MinMark);
                AddDecimalParameter(command, "@MaxMark", commentText.MaxMark);
                AddParameter(command, "@IsActive", DbType.Boolean, commentText.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting comment text: {ex.Message}");
            }
        }

     
        /// <summary>
        /// Makes none of the checks InsertCommentTextAsync makes; values are sent as given. The
        /// descriptor id is not sent, so this method cannot move a text to another descriptor.
        /// Success means the scalar converts to a number above zero.
        /// </summary>
        public async Task<bool> UpdateCommentTextAsync(CommentTextDTO commentText)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_UpdateCommentText";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentTextId", DbType.Int32, commentText.CommentTextId);
                AddParameter(command, "@CommentText", DbType.String, 500, commentText.CommentText);
                AddDecimalParameter(command, "@MinMark", commentText.MinMark);
                AddDecimalParameter(command, "@MaxMark", commentText.MaxMark);
                AddParameter(command, "@IsActive", DbType.Boolean, commentText.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating comment text: {ex.Message}");
            }
        }

        /// <summary>
        /// Same shape as DeleteCommentDescriptorAsync for a single text: inline soft delete by
        /// default, the hard-delete procedure when softDelete is false.
        /// </summary>
        public async Task<bool> DeleteCommentTextAsync(int commentTextId, bool softDelete = true)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                if (softDelete)
                {
                    // Soft delete - just mark as inactive
                    using var softCommand = connection.CreateCommand();
                    // As with descriptors, only the id is matched, so repeating a soft delete
                    // returns true and touches ModifiedDate again.
                    softCommand.CommandText = @"UPDATE [dbo].[asst_CommentText] 
                                              SET IsActive = 0, ModifiedDate = GETDATE() 
                                              WHERE CommentTextId = @CommentTextId";

                    var param = softCommand.CreateParameter();
                    param.ParameterName = "@CommentTextId";
                    param.DbType = DbType.Int32;
                    param.Value = commentTextId;
                    softCommand.Parameters.Add(param);

                    var affected = await softCommand.ExecuteNonQueryAsync();
                    return affected > 0;
                }
                else
                {
                    // Hard delete
                    using var command = connection.CreateCommand();
                    command.CommandText = "asstsp_DeleteCommentText";
                    command.CommandType = CommandType.StoredProcedure;

                    AddParameter(command, "@CommentTextId", DbType.Int32, commentTextId);

                    var result = await command.ExecuteScalarAsync();
                    return result != null && Convert.ToInt32(result) > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting comment text: {ex.Message}");
            }
        }

        #endregion

        #region Report Card Comment Selection

        /// <summary>
        /// Sends the period, class, type and mark to the procedure and returns the first row as a
        /// text, or null when none comes back. When several rows come back, the procedure's
        /// ordering decides which text is returned, not this code; the mark is declared as
        /// decimal(18,2).
        /// </summary>
        public async Task<CommentTextDTO?> GetCommentByMarkAsync(CommentByMarkRequestDTO request)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentByMark";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@AcademicYear", DbType.Int32, request.AcademicYear);
                AddParameter(command, "@Term", DbType.String, 50, request.Term);
                AddParameter(command, "@Class", DbType.String, 50, request.Class);
                AddParameter(command, "@CommentType", DbType.String, 50, request.CommentType);
                AddDecimalParameter(command, "@Mark", request.Mark);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return new CommentTextDTO
                    {
                        CommentTextId = reader.GetInt32(0),
                        CommentDescriptorId = reader.GetInt32(1),
                        CommentText = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                        MinMark = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3),
                        MaxMark = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4),
                        IsActive = reader.GetBoolean(5),
                        CreatedDate = reader.GetDateTime(6),
                        ModifiedDate = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment by mark: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Reads every comment type, active and inactive alike, sorted by name in SQL. CommentType
        /// is read without a NULL check, so a NULL name makes GetString throw and the whole call
        /// fails.
        /// </summary>
        public async Task<List<CommentTypeDTO>> GetCommentTypesAsync()
        {
            var types = new List<CommentTypeDTO>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT CommentTypeId, CommentType, IsActive, CreatedDate, ModifiedDate 
                                      FROM [dbo].[asst_CommentType] 
                                      ORDER BY CommentType";
                command.CommandType = CommandType.Text;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var type = new CommentTypeDTO
                    {
                        CommentTypeId = reader.GetInt32(0),
                        CommentType = reader.GetString(1),
                        IsActive = reader.GetBoolean(2),
                        CreatedDate = reader.GetDateTime(3),
                        ModifiedDate = reader.IsDBNull(4) ? null : reader.GetDateTime(4)
                    };

                    types.Add(type);
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment types: {ex.Message}");
            }

            return types;
        }

        /// <summary>
        /// Inline-SQL lookup by id that returns null when no row matches; IsActive is not filtered,
        /// so inactive types are found too.
        /// </summary>
        public async Task<CommentTypeDTO?> GetCommentTypeByIdAsync(int commentTypeId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT CommentTypeId, CommentType, IsActive, CreatedDate, ModifiedDate 
                                      FROM [dbo].[asst_CommentType] 
                                      WHERE CommentTypeId = @CommentTypeId";
                command.CommandType = CommandType.Text;

                var param = command.CreateParameter();
                param.ParameterName = "@CommentTypeId";
                param.DbType = DbType.Int32;
                param.Value = commentTypeId;
                command.Parameters.Add(param);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return new CommentTypeDTO
                    {
                        CommentTypeId = reader.GetInt32(0),
                        CommentType = reader.GetString(1),
                        IsActive = reader.GetBoolean(2),
                        CreatedDate = reader.GetDateTime(3),
                        ModifiedDate = reader.IsDBNull(4) ? null : reader.GetDateTime(4)
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment type by ID: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Matches the name with SQL equality, so whether 'Effort' matches 'effort' depends on the
        /// column's collation. The parameter is declared with Size 50, like the other name
        /// parameters.
        /// </summary>
        public async Task<CommentTypeDTO?> GetCommentTypeByNameAsync(string commentType)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT CommentTypeId, CommentType, IsActive, CreatedDate, ModifiedDate 
                                      FROM [dbo].[asst_CommentType] 
                                      WHERE CommentType = @CommentType";
                command.CommandType = CommandType.Text;

                var param = command.CreateParameter();
                param.ParameterName = "@CommentType";
                param.DbType = DbType.String;
                param.Size = 50;
                param.Value = commentType;
                command.Parameters.Add(param);

                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    return new CommentTypeDTO
                    {
                        CommentTypeId = reader.GetInt32(0),
                        CommentType = reader.GetString(1),
                        IsActive = reader.GetBoolean(2),
                        CreatedDate = reader.GetDateTime(3),
                        ModifiedDate = reader.IsDBNull(4) ? null : reader.GetDateTime(4)
                    };
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment type by name: {ex.Message}");
            }

            return null;
        }

      

        /// <summary>
        /// Sends only the name and active flag. The returned id is the int in the procedure's first
        /// column, or 0 when it returns no rows.
        /// </summary>
        public async Task<int> InsertCommentTypeAsync(CommentTypeDTO commentType)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_InsertCommentType";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentType", DbType.String, 50, commentType.CommentType);
                AddParameter(command, "@IsActive", DbType.Boolean, commentType.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting comment type: {ex.Message}");
            }
        }

        /// <summary>
        /// Replaces the name and flag for the given id and returns true when the scalar converts to
        /// a number above zero.
        /// </summary>
        public async Task<bool> UpdateCommentTypeAsync(CommentTypeDTO commentType)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_UpdateCommentType";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentTypeId", DbType.Int32, commentType.CommentTypeId);
                AddParameter(command, "@CommentType", DbType.String, 50, commentType.CommentType);
                AddParameter(command, "@IsActive", DbType.Boolean, commentType.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating comment type: {ex.Message}");
            }
        }

        /// <summary>
        /// Unlike the descriptor and text deletes there is no inline soft path here. forceDelete is
        /// only passed through, so the procedure decides what it changes; a null scalar gives
        /// false.
        /// </summary>
        public async Task<bool> DeleteCommentTypeAsync(int commentTypeId, bool forceDelete = false)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_DeleteCommentType";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@CommentTypeId", DbType.Int32, commentTypeId);
                AddParameter(command, "@ForceDelete", DbType.Boolean, forceDelete);

                var result = await command.ExecuteScalarAsync();
                return result != null && Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting comment type: {ex.Message}");
            }
        }


        #endregion

        #region Utility Methods

        /// <summary>
        /// Returns four lists keyed AcademicYears, Terms, Classes and CommentTypes, which exist
        /// even when empty. The procedure yields (type, value) rows, and each value goes into the
        /// list named by its type.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> GetFilterOptionsAsync()
        {
            var options = new Dictionary<string, List<string>>
            {
                ["AcademicYears"] = new List<string>(),
                ["Terms"] = new List<string>(),
                ["Classes"] = new List<string>(),
                ["CommentTypes"] = new List<string>()
            };

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetCommentFilterOptions";
                command.CommandType = CommandType.StoredProcedure;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var optionType = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                    var optionValue = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                    // Rows with an empty or NULL type or value are dropped, as are rows whose type
                    // is not one of the four known names.
                    if (!string.IsNullOrEmpty(optionValue) && !string.IsNullOrEmpty(optionType))
                    {
                        // Contains keeps each list free of duplicates. When a type matches but its
                        // value is already present, the condition fails and the else-if chain
                        // tests other names, none of which can match, so the row is skipped.
                        if (optionType == "AcademicYear" && !options["AcademicYears"].Contains(optionValue))
                            options["AcademicYears"].Add(optionValue);
                        else if (optionType == "Term" && !options["Terms"].Contains(optionValue))
                            options["Terms"].Add(optionValue);
                        else if (optionType == "Class" && !options["Classes"].Contains(optionValue))
                            options["Classes"].Add(optionValue);
                        else if (optionType == "CommentType" && !options["CommentTypes"].Contains(optionValue))
                            options["CommentTypes"].Add(optionValue);
                    }
                }

                // Sort each list
                options["AcademicYears"].Sort();
                // Values are strings, so sorting is textual: '1000' sorts before '999' because '1'
                // compares below '9'.
                options["Terms"].Sort();
                options["Classes"].Sort();
                options["CommentTypes"].Sort();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting comment filter options: {ex.Message}");
            }

            return options;
        }

        /// <summary>
        /// Sends the four period fields plus the Comments collection serialised as one JSON string,
        /// which the procedure has to parse. Renaming properties on the element type therefore
        /// changes what it receives. Returns the procedure's scalar as an int.
        /// </summary>
        public async Task<int> BulkInsertCommentsAsync(CommentBulkInsertDTO bulkDTO)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_BulkInsertComments";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@AcademicYear", DbType.Int32, bulkDTO.AcademicYear);
                AddParameter(command, "@Term", DbType.String, 50, bulkDTO.Term);
                AddParameter(command, "@Class", DbType.String, 50, bulkDTO.Class);
                AddParameter(command, "@CommentType", DbType.String, 50, bulkDTO.CommentType);

                // Convert comments to JSON
                var commentsJson = JsonSerializer.Serialize(bulkDTO.Comments);
                // Size -1 is not above zero, so the helper leaves Size unset. With default
                // JsonSerializer options, property names keep their C# casing, and a null Comments
                // serialises to the text 'null'.
                AddParameter(command, "@Comments", DbType.String, -1, commentsJson);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error bulk inserting comments: {ex.Message}");
            }
        }

        /// <summary>
        /// The procedure does the whole copy from the source period to the target period; this
        /// method returns its scalar as an int.
        /// </summary>
        public async Task<int> CopyCommentsBetweenPeriodsAsync(CommentCopyDTO copyDTO)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_CopyCommentsBetweenPeriods";
                command.CommandType = CommandType.StoredProcedure;

                // Source parameters
                AddParameter(command, "@SourceAcademicYear", DbType.Int32, copyDTO.SourceAcademicYear);
                AddParameter(command, "@SourceTerm", DbType.String, 50, copyDTO.SourceTerm);
                AddParameter(command, "@SourceClass", DbType.String, 50, copyDTO.SourceClass);
                AddParameter(command, "@SourceCommentType", DbType.String, 50, copyDTO.SourceCommentType);

                // Target parameters
                AddParameter(command, "@TargetAcademicYear", DbType.Int32, copyDTO.TargetAcademicYear);
                AddParameter(command, "@TargetTerm", DbType.String, 50, copyDTO.TargetTerm);
                AddParameter(command, "@TargetClass", DbType.String, 50, copyDTO.TargetClass);
                // A null TargetCommentType falls back to the source type. Copying Term 1 'Effort'
                // comments to Term 2 without naming a type therefore targets 'Effort' again.
                AddParameter(command, "@TargetCommentType", DbType.String, 50,
                    copyDTO.TargetCommentType ?? copyDTO.SourceCommentType);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error copying comments: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates run one after another with no shared transaction. If one throws, the earlier
        /// updates stay applied and the rest are skipped. True only when every update affected its
        /// row.
        /// </summary>
        public async Task<bool> BulkUpdateCommentsAsync(List<CommentTextDTO> commentTexts)
        {
            try
            {
                // Starts true, so an empty list returns true without touching the database.
                var allUpdated = true;
                foreach (var comment in commentTexts)
                {
                    // &= on bools does not short-circuit, so every item is still updated after one
                    // returns false. For results true, false, true all three run and the method
                    // returns false. An exception from an item is wrapped again, for example
                    // 'Error bulk updating comments: Error updating comment text: ...'.
                    allUpdated &= await UpdateCommentTextAsync(comment);
                }
                return allUpdated;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error bulk updating comments: {ex.Message}");
            }
        }

        public async Task<bool> BulkDeleteCommentsAsync(List<int> commentTextIds)
        {
            try
            {
                // Every id is hard-deleted one by one with no transaction. A failure partway
                // through leaves the earlier deletions in place. True only when every id deleted a
                // row.
                var allDeleted = true;
                // An empty list returns true with no database call.
                foreach (var id in commentTextIds)
                {
                    // Passing false selects the hard-delete procedure, although the single-item
                    // default is a soft delete. &= keeps deleting after a false result, and only
                    // an exception stops the loop.
                    allDeleted &= await DeleteCommentTextAsync(id, false); // Hard delete
                }
                return allDeleted;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error bulk deleting comments: {ex.Message}");
            }
        }

        #endregion

        #region Validation Methods

        /// <summary>
        /// Loads the descriptor's texts through GetCommentTextsByDescriptorAsync and checks them in
        /// memory. Overlaps are errors that make IsValid false, but gaps are only warnings. A
        /// result with nothing but gap warnings therefore still has IsValid true and the summary
        /// 'All mark ranges are valid'.
        /// </summary>
        public async Task<ValidationResultDTO> ValidateMarkRangesAsync(int commentDescriptorId)
        {
            var result = new ValidationResultDTO { IsValid = true, Issues = new List<ValidationIssueDTO>() };

            try
            {
                var comments = await GetCommentTextsByDescriptorAsync(commentDescriptorId);

                // An empty descriptor, including an unknown id that yields no texts, is an error;
                // here AffectedCommentId holds the descriptor id rather than a text id.
                if (!comments.Any())
                {
                    result.IsValid = false;
                    result.Issues.Add(new ValidationIssueDTO
                    {
                        Severity = "Error",
                        Message = "No comment texts found for this descriptor",
                        AffectedCommentId = commentDescriptorId
                    });
                    result.Summary = "No comment texts to validate";
                    return result;
                }

                // Check for overlaps
                for (int i = 0; i < comments.Count; i++)
                {
                    // Every unordered pair is compared once, so 4 texts give 6 comparisons. Only
                    // the first text's id of a pair is recorded, and a text overlapping three
                    // others produces three issues.
                    for (int j = i + 1; j < comments.Count; j++)
                    {
                        var comment1 = comments[i];
                        var comment2 = comments[j];

                        // Check if ranges overlap
                        if (comment1.MinMark <= comment2.MaxMark && comment2.MinMark <= comment1.MaxMark)
                        {
                            // Bounds are inclusive on both sides, so 0-49 and 49-100 overlap at
                            // 49, while 0-49.99 and 50-100 do not.
                            result.IsValid = false;
                            result.Issues.Add(new ValidationIssueDTO
                            {
                                Severity = "Error",
                                Message = $"Overlapping ranges: '{comment1.CommentText}' ({comment1.MinMark}-{comment1.MaxMark}) and '{comment2.CommentText}' ({comment2.MinMark}-{comment2.MaxMark})",
                                AffectedCommentId = comment1.CommentTextId
                            });
                        }
                    }
                }

                // Check for gaps in coverage
                var sortedComments = comments.OrderBy(c => c.MinMark).ToList();
                // After sorting by MinMark, each range is compared only with the next one. Count -
                // 1 keeps i + 1 in range, and a single text runs no iterations.
                for (int i = 0; i < sortedComments.Count - 1; i++)
                {
                    // The 0.01 step suits two-decimal marks. For 0-49.99 followed by 50-100, 49.99
                    // + 0.01 = 50 is not below 50, so there is no gap; for 0-49 followed by
                    // 50-100, 49.01 < 50 is reported as a gap. Overlapping neighbours never count
                    // as gaps, since MaxMark is then at or above the next MinMark.
                    if (sortedComments[i].MaxMark + 0.01m < sortedComments[i + 1].MinMark)
                    {
                        result.Issues.Add(new ValidationIssueDTO
                        {
                            Severity = "Warning",
                            Message = $"Gap detected between '{sortedComments[i].CommentText}' (ends at {sortedComments[i].MaxMark}) and '{sortedComments[i + 1].CommentText}' (starts at {sortedComments[i + 1].MinMark})",
                            AffectedCommentId = sortedComments[i].CommentTextId
                        });
                    }
                }

                result.Summary = result.IsValid ? "All mark ranges are valid" : "Mark range issues detected";
            }
            catch (Exception ex)
            {
                throw new Exception($"Error validating mark ranges: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Counts only rows with IsActive = 1, so a descriptor soft-deleted by
        /// DeleteCommentDescriptorAsync reports false here.
        /// </summary>
        public async Task<bool> CommentDescriptorExistsAsync(int commentDescriptorId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT COUNT(1) FROM [dbo].[asst_CommentDescriptor] 
                                      WHERE CommentDescriptorId = @CommentDescriptorId AND IsActive = 1";

                var param = command.CreateParameter();
                param.ParameterName = "@CommentDescriptorId";
                param.DbType = DbType.Int32;
                param.Value = commentDescriptorId;
                command.Parameters.Add(param);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error checking comment descriptor existence: {ex.Message}");
            }
        }

        /// <summary>
        /// Same active-only count for a single text, so a text soft-deleted by
        /// DeleteCommentTextAsync reports false.
        /// </summary>
        public async Task<bool> CommentTextExistsAsync(int commentTextId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT COUNT(1) FROM [dbo].[asst_CommentText] 
                                      WHERE CommentTextId = @CommentTextId AND IsActive = 1";

                var param = command.CreateParameter();
                param.ParameterName = "@CommentTextId";
                param.DbType = DbType.Int32;
                param.Value = commentTextId;
                command.Parameters.Add(param);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error checking comment text existence: {ex.Message}");
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Sized variant, used for strings. Size is set only for positive values, so -1 and 0 leave
        /// the provider's default. Both null and DBNull.Value end up as DBNull.Value, and the
        /// comparison works by reference because DBNull.Value is a singleton.
        /// </summary>
        private void AddParameter(DbCommand command, string name, DbType type, int size, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            if (size > 0) param.Size = size;

            if (value == null || value == DBNull.Value)
                param.Value = DBNull.Value;
            else
                param.Value = value;

            command.Parameters.Add(param);
        }

        /// <summary>
        /// Unsized variant, used for ints and bools. A nullable argument such as
        /// filter?.AcademicYear arrives boxed, so a missing value arrives as null and is sent as
        /// DBNull.
        /// </summary>
        private void AddParameter(DbCommand command, string name, DbType type, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;

            if (value == null || value == DBNull.Value)
                param.Value = DBNull.Value;
            else
                param.Value = value;

            command.Parameters.Add(param);
        }

        /// <summary>
        /// Declares decimal(18,2) for marks and sends DBNull when the value is null.
        /// </summary>
        private void AddDecimalParameter(DbCommand command, string name, decimal? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = DbType.Decimal;
            param.Precision = 18;
            param.Scale = 2;
            param.Value = value.HasValue ? value.Value : DBNull.Value;
            command.Parameters.Add(param);
        }

        #endregion
    }
}
