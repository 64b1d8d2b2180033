/*
 * Reads and writes grade descriptors and the mark-band remarks under them. It runs stored
 * procedures and one SQL query on the raw connection taken from the shared SchoolDbContext. Each
 * public method opens that connection only when it is not already open and leaves it open
 * afterwards. Read methods fold joined rows, one per descriptor and remark pair, into descriptor
 * objects that carry remark lists. Write methods build parameters through three private helpers
 * and turn a single returned scalar into an id or a success flag. Any failure is rethrown as a
 * plain Exception whose message is a method-specific prefix followed by the original message.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Admin;
using System.Data;

namespace LanvoVik.Repositories
{
    /// <summary>
    /// Implements IGradeScaleRepository with no state beyond the injected context, so every method
    /// works on that context's one connection.
    /// </summary>
    public class GradeScaleRepository : IGradeScaleRepository
    {
        /// <summary>
        /// Source of the DbConnection that every method borrows; it comes from the context and is
        /// not disposed here.
        /// </summary>
        private readonly SchoolDbContext _context;

        public GradeScaleRepository(SchoolDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The filter's four properties map one-to-one onto stored procedure parameters. A null
        /// filter, or a null property on it, sends DBNull for that parameter. Rows are read by
        /// position: columns 0 to 7 hold descriptor fields and columns 8 to 12 hold an optional
        /// remark.
        /// </summary>
        public async Task<List<GradeDescriptorDTO>> GetDescriptorsAsync(GradeScaleFilterDTO? filter = null)
        {
            var descriptors = new List<GradeDescriptorDTO>();
            // Merges repeated rows by DescriptorId. A descriptor with two remarks arrives as two
            // rows with the same id in column 0: the first row creates the object and both rows
            // add a remark.
            var descriptorDict = new Dictionary<int, GradeDescriptorDTO>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                // A connection that is already open, from earlier EF work or a previous call, is
                // reused as it is rather than reopened.
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetGradeDescriptors";
                command.CommandType = CommandType.StoredProcedure;

                // Add parameters in the correct order
                var gradeLevelParam = command.CreateParameter();
                gradeLevelParam.ParameterName = "@GradeLevel";
                gradeLevelParam.DbType = DbType.String;
                gradeLevelParam.Size = 50;
                // The cast to object lets ?? join a string and DBNull.Value into one expression;
                // without it the two sides have no common type.
                gradeLevelParam.Value = filter?.GradeLevel ?? (object)DBNull.Value;
                command.Parameters.Add(gradeLevelParam);

                var levelTypeParam = command.CreateParameter();
                levelTypeParam.ParameterName = "@LevelType";
                levelTypeParam.DbType = DbType.String;
                levelTypeParam.Size = 50;
                levelTypeParam.Value = filter?.LevelType ?? (object)DBNull.Value;
                command.Parameters.Add(levelTypeParam);

                var gradeParam = command.CreateParameter();
                gradeParam.ParameterName = "@Grade";
                gradeParam.DbType = DbType.String;
                // The grade is sent with size 5 for this filter, as insert and update allow five.
                gradeParam.Size = 5;
                gradeParam.Value = filter?.Grade ?? (object)DBNull.Value;
                command.Parameters.Add(gradeParam);

                var descriptorParam = command.CreateParameter();
                descriptorParam.ParameterName = "@DescriptorName";
                descriptorParam.DbType = DbType.String;
                descriptorParam.Size = 50;
                descriptorParam.Value = filter?.Descriptor ?? (object)DBNull.Value;
                command.Parameters.Add(descriptorParam);

                // The reader is disposed at the end of the try block, before the connection can
                // run another command.
                using var reader = await command.ExecuteReaderAsync();
                
                while (await reader.ReadAsync())
                {
                    int descriptorId = reader.GetInt32(0);
                    
                    // Only the first row for an id fills the descriptor fields. Later rows for the
                    // same id feed only their remark columns, and their descriptor columns are
                    // ignored. Null descriptor columns become an empty string or 0, and a null
                    // IsActive becomes true.
                    if (!descriptorDict.ContainsKey(descriptorId))
                    {
                        var descriptor = new GradeDescriptorDTO
                        {
                            DescriptorId = descriptorId,
                            Grade = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            DescriptorName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                            GradeLevel = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                            MinMark = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4),
                            MaxMark = reader.IsDBNull(5) ? 0 : reader.GetDecimal(5),
                            SortOrder = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                            IsActive = reader.IsDBNull(7) ? true : reader.GetBoolean(7),
                            Remarks = new List<GradeRemarkDTO>()
                        };
                        descriptorDict[descriptorId] = descriptor;
                    }

                    // Add remark if exists
                    if (!reader.IsDBNull(8)) // RemarkId
                    {
                        // A row whose column 8 is null still creates its descriptor, so a
                        // descriptor with no remarks comes back with an empty Remarks list.
                        // DescriptorId is copied from column 0 of the same row and not from a
                        // remark column.
                        var remark = new GradeRemarkDTO
                        {
                            RemarkId = reader.GetInt32(8),
                            DescriptorId = descriptorId,
                            MinMark = reader.IsDBNull(9) ? 0 : reader.GetDecimal(9),
                            MaxMark = reader.IsDBNull(10) ? 0 : reader.GetDecimal(10),
                            RemarkText = reader.IsDBNull(11) ? string.Empty : reader.GetString(11),
                            IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12)
                        };
                        descriptorDict[descriptorId].Remarks.Add(remark);
                    }
                }

                // Descriptors are ordered by SortOrder ascending. For example, values 3, 1 and 2
                // come out as 1, 2, 3.
                descriptors = descriptorDict.Values
                    .OrderBy(d => d.SortOrder)
                    .Select(d =>
                    {
                        // The Select changes each descriptor in place: it replaces Remarks with a
                        // copy sorted by MinMark ascending and returns the same object.
                        d.Remarks = d.Remarks.OrderBy(r => r.MinMark).ToList();
                        return d;
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                // Callers receive only a plain Exception. The original exception object is not
                // attached, so only its message text carries over.
                throw new Exception($"Error getting descriptors: {ex.Message}");
            }

            // With no rows this is the empty list created at the start, not null.
            return descriptors;
        }

        /// <summary>
        /// Uses the same positional row shape as GetDescriptorsAsync. Here the remarks keep the
        /// order in which rows arrive and are not re-sorted by MinMark.
        /// </summary>
        public async Task<GradeDescriptorDTO?> GetDescriptorByIdAsync(int descriptorId)
        {
            // With no matching rows null is returned, so callers can answer "not found".
            var descriptor = new GradeDescriptorDTO();
            // Tells the placeholder object created above apart from a descriptor actually read
            // from a row.
            bool descriptorLoaded = false;

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetDescriptorById";
                command.CommandType = CommandType.StoredProcedure;

                var parameter = command.CreateParameter();
                parameter.ParameterName = "@DescriptorId";
                parameter.DbType = DbType.Int32;
                parameter.Value = descriptorId;
                command.Parameters.Add(parameter);

                using var reader = await command.ExecuteReaderAsync();
                
                while (await reader.ReadAsync())
                {
                    if (!descriptorLoaded)
                    {
                        // The descriptor fields come from the first row only. DescriptorId here is
                        // read from column 0, while the remarks below take the method argument.
                        descriptor = new GradeDescriptorDTO
                        {
                            DescriptorId = reader.GetInt32(0),
                            Grade = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                            DescriptorName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                            GradeLevel = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                            MinMark = reader.IsDBNull(4) ? 0 : reader.GetDecimal(4),
                            MaxMark = reader.IsDBNull(5) ? 0 : reader.GetDecimal(5),
                            SortOrder = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                            IsActive = reader.IsDBNull(7) ? true : reader.GetBoolean(7),
                            Remarks = new List<GradeRemarkDTO>()
                        };
                        // The flag is set before the remark check in the same pass of the loop, so
                        // the first row's remark is also attached.
                        descriptorLoaded = true;
                    }
                    
                    // Add remark if exists
                    if (!reader.IsDBNull(8)) // RemarkId
                    {
                        var remark = new GradeRemarkDTO
                        {
                            RemarkId = reader.GetInt32(8),
                            DescriptorId = descriptorId,
                            MinMark = reader.IsDBNull(9) ? 0 : reader.GetDecimal(9),
                            MaxMark = reader.IsDBNull(10) ? 0 : reader.GetDecimal(10),
                            RemarkText = reader.IsDBNull(11) ? string.Empty : reader.GetString(11),
                            IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12)
                        };
                        // Appends to the object built from the first row, so every row's remark
                        // ends up under one descriptor.
                        descriptor.Remarks.Add(remark);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting descriptor by ID: {ex.Message}");
            }

            // Zero rows give null. One or more rows give the descriptor with all remarks gathered
            // from them.
            return descriptorLoaded ? descriptor : null;
        }

        /// <summary>
        /// Returns the scalar from the insert procedure as an int. Convert.ToInt32 turns a null
        /// scalar into 0, while a DBNull scalar throws and is wrapped below. IsActive is not sent
        /// on insert.
        /// </summary>
        public async Task<int> InsertDescriptorAsync(GradeDescriptorDTO descriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_InsertDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                // Grade is sent with size 5 here, as in the list filter.
                AddParameter(command, "@Grade", DbType.String, 5, descriptor.Grade);
                // The sized overload turns a null string into DBNull.
                AddParameter(command, "@DescriptorName", DbType.String, 50, descriptor.DescriptorName);
                AddParameter(command, "@GradeLevel", DbType.String, 50, descriptor.GradeLevel);
                // Decimal marks are sent with precision 5 and scale 2, which fits values up to
                // 999.99.
                AddDecimalParameter(command, "@MinMark", descriptor.MinMark);
                AddDecimalParameter(command, "@MaxMark", descriptor.MaxMark);
                // The unsized overload suits value types such as int and bool, which are never
                // null.
                AddParameter(command, "@SortOrder", DbType.Int32, descriptor.SortOrder);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends every descriptor field, IsActive included, keyed by DescriptorId. Returns true
        /// only when the scalar converts to a positive number, so a null scalar gives 0 and false.
        /// </summary>
        public async Task<bool> UpdateDescriptorAsync(GradeDescriptorDTO descriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_UpdateDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@DescriptorId", DbType.Int32, descriptor.DescriptorId);
                AddParameter(command, "@Grade", DbType.String, 5, descriptor.Grade);
                AddParameter(command, "@DescriptorName", DbType.String, 50, descriptor.DescriptorName);
                AddParameter(command, "@GradeLevel", DbType.String, 50, descriptor.GradeLevel);
                AddDecimalParameter(command, "@MinMark", descriptor.MinMark);
                AddDecimalParameter(command, "@MaxMark", descriptor.MaxMark);
                AddParameter(command, "@SortOrder", DbType.Int32, descriptor.SortOrder);
                AddParameter(command, "@IsActive", DbType.Boolean, descriptor.IsActive);

                // The procedure's single result value is read as the success signal; rows it
                // returns beyond the first cell are not read.
                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns false when the scalar is null or not positive. A DBNull scalar still throws in
        /// Convert.ToInt32 and comes out as the wrapped exception.
        /// </summary>
        public async Task<bool> DeleteDescriptorAsync(int descriptorId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_DeleteDescriptor";
                command.CommandType = CommandType.StoredProcedure;

                var parameter = command.CreateParameter();
                parameter.ParameterName = "@DescriptorId";
                parameter.DbType = DbType.Int32;
                parameter.Value = descriptorId;
                command.Parameters.Add(parameter);

                var result = await command.ExecuteScalarAsync();
                return result != null && Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads remarks for one descriptor with a text query instead of a stored procedure. Only
        /// active rows are returned, already ordered by MinMark in SQL. Columns are taken by
        /// position from SELECT *, so this depends on the table's column order: id, descriptor id,
        /// min, max, text, active flag.
        /// </summary>
        public async Task<List<GradeRemarkDTO>> GetRemarksByDescriptorAsync(int descriptorId)
        {
            var remarks = new List<GradeRemarkDTO>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                // The id is passed as a parameter and never concatenated into the SQL text.
                command.CommandText = "SELECT * FROM sch_GradeRemark WHERE DescriptorId = @DescriptorId AND IsActive = 1 ORDER BY MinMark";
                command.CommandType = CommandType.Text;

                var parameter = command.CreateParameter();
                parameter.ParameterName = "@DescriptorId";
                parameter.DbType = DbType.Int32;
                parameter.Value = descriptorId;
                command.Parameters.Add(parameter);

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // Only RemarkText is checked for null. A null in any other column throws here
                    // and is wrapped by the catch.
                    remarks.Add(new GradeRemarkDTO
                    {
                        RemarkId = reader.GetInt32(0),
                        DescriptorId = reader.GetInt32(1),
                        MinMark = reader.GetDecimal(2),
                        MaxMark = reader.GetDecimal(3),
                        RemarkText = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                        IsActive = reader.GetBoolean(5)
                    });
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting remarks: {ex.Message}");
            }

            return remarks;
        }

        /// <summary>
        /// RemarkText is sent with size 200. The returned scalar is converted the same way as in
        /// InsertDescriptorAsync, so a null scalar yields 0.
        /// </summary>
        public async Task<int> InsertRemarkAsync(GradeRemarkDTO remark)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_InsertRemark";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@DescriptorId", DbType.Int32, remark.DescriptorId);
                AddDecimalParameter(command, "@MinMark", remark.MinMark);
                AddDecimalParameter(command, "@MaxMark", remark.MaxMark);
                AddParameter(command, "@RemarkText", DbType.String, 200, remark.RemarkText);
                AddParameter(command, "@IsActive", DbType.Boolean, remark.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting remark: {ex.Message}");
            }
        }

        /// <summary>
        /// Identified by RemarkId alone. DescriptorId is not sent, so this call cannot move a
        /// remark to another descriptor.
        /// </summary>
        public async Task<bool> UpdateRemarkAsync(GradeRemarkDTO remark)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_UpdateRemark";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@RemarkId", DbType.Int32, remark.RemarkId);
                AddDecimalParameter(command, "@MinMark", remark.MinMark);
                AddDecimalParameter(command, "@MaxMark", remark.MaxMark);
                AddParameter(command, "@RemarkText", DbType.String, 200, remark.RemarkText);
                AddParameter(command, "@IsActive", DbType.Boolean, remark.IsActive);

                var result = await command.ExecuteScalarAsync();
                return Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating remark: {ex.Message}");
            }
        }

        /// <summary>
        /// Same result rule as DeleteDescriptorAsync: true only for a positive non-null scalar.
        /// </summary>
        public async Task<bool> DeleteRemarkAsync(int remarkId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_DeleteRemark";
                command.CommandType = CommandType.StoredProcedure;

                var parameter = command.CreateParameter();
                parameter.ParameterName = "@RemarkId";
                parameter.DbType = DbType.Int32;
                parameter.Value = remarkId;
                command.Parameters.Add(parameter);

                var result = await command.ExecuteScalarAsync();
                return result != null && Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting remark: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds three fixed lists for filter dropdowns from rows of value (column 0) and filter
        /// type (column 1). Rows whose type matches none of the three names, or that have an empty
        /// value or type, are skipped. Example: rows B/Grade, A/Grade, B/Grade give Grades of All,
        /// A, B.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> GetFilterOptionsAsync()
        {
            var options = new Dictionary<string, List<string>>
            {
                ["GradeLevels"] = new List<string>(),
                ["LevelTypes"] = new List<string>(),
                ["Grades"] = new List<string>()
            };

            try
            {
                var connection = _context.Database.GetDbConnection();
                if (connection.State != ConnectionState.Open) await connection.OpenAsync();

                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetFilterOptions";
                command.CommandType = CommandType.StoredProcedure;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var value = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                    var filterType = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(filterType))
                    {
                        // Contains uses exact, case-sensitive string equality, so "a" and "A" are
                        // both kept while exact repeats are dropped. Each check scans the whole
                        // list.
                        if (filterType == "GradeLevel" && !options["GradeLevels"].Contains(value))
                            options["GradeLevels"].Add(value);
                        else if (filterType == "LevelType" && !options["LevelTypes"].Contains(value))
                            options["LevelTypes"].Add(value);
                        else if (filterType == "Grade" && !options["Grades"].Contains(value))
                            options["Grades"].Add(value);
                    }
                }

                // Sort the values
                options["GradeLevels"].Sort();
                // List.Sort with no comparer uses the default string comparer, which orders by the
                // current culture.
                options["LevelTypes"].Sort();
                options["Grades"].Sort();

                // Add "All" at the beginning
                options["GradeLevels"].Insert(0, "All");
                // "All" is inserted after sorting so that it stays at index 0; sorting afterwards
                // would move it to its alphabetical place.
                options["LevelTypes"].Insert(0, "All");
                options["Grades"].Insert(0, "All");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting filter options: {ex.Message}");
            }

            // When the procedure returns no rows, each list holds only "All". The three keys are
            // always present.
            return options;
        }

        /// <summary>
        /// The sized variant replaces a null value with DBNull.Value. All string parameters in this
        /// class go through it.
        /// </summary>
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, int size, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            param.Size = size;
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// The unsized variant assigns the value unchanged with no DBNull substitution. The callers
        /// here pass only ints and bools, and the provider picks the size.
        /// </summary>
        private void AddParameter(System.Data.Common.DbCommand command, string name, DbType type, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = type;
            param.Value = value;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Fixes precision at 5 and scale at 2 for every mark parameter. For example, 85.5 goes out
        /// as 85.50, and the largest value the declared type holds is 999.99.
        /// </summary>
        private void AddDecimalParameter(System.Data.Common.DbCommand command, string name, decimal value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.DbType = DbType.Decimal;
            param.Precision = 5;
            param.Scale = 2;
            param.Value = value;
            command.Parameters.Add(param);
        }
    }
}
