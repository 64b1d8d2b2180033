/*
 * Gives the admin screens their data through database stored procedures and one inline query, all
 * run over the Entity Framework context's own connection rather than through entity queries. Each
 * public method takes the same path: get the context's connection, open it, build a command with
 * typed parameters (through the private AddParameter and AddDecimalParameter helpers or inline),
 * execute it, and map the columns, by ordinal or by name, into DTOs. Writes report success through
 * an output id, an affected-row count or a scalar the procedure selects. Failures are rethrown as
 * a plain Exception whose message names the procedure or action. Only the dashboard statistics use
 * entity queries.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using LanvoVik.DTOs.Users;
using LanvoVik.DTOs.Admin;
using System.Data.Common;
using LanvoVik.Data;

namespace LanvoVik.Repositories.Admin
{
    /// <summary>
    /// Keeps no state of its own besides the context. Each method builds and disposes its own
    /// command and reader. The connection is never placed in a using, because it belongs to the
    /// context and disposing it would affect every later call through that context. Because every
    /// method goes through one shared connection, calls on the same instance should be awaited one
    /// after another rather than run in parallel.
    /// </summary>
    public class AdminRepository : IAdminRepository
    {
        /// <summary>
        /// Is the only route to the database. The procedure methods borrow its underlying
        /// connection, and GetDashboardStatisticsAsync uses its entity sets. An EF Core context
        /// does not support concurrent operations, so two overlapping awaits on one repository
        /// would both hit this single context.
        /// </summary>
        private readonly SchoolDbContext _context;

        /// <summary>
        /// Stores the context the caller provides and never creates or disposes it, so the
        /// repository can be used only while that context is alive.
        /// </summary>
        public AdminRepository(SchoolDbContext context)
        {
            _context = context;
        }

        // Department operations
        public async Task<List<DepartmentDTO>> GetDepartmentsAsync(bool? isActive = null)
        {
            // Starts as an empty list, so a procedure that returns no rows gives the caller an
            // empty list rather than null.
            var departments = new List<DepartmentDTO>();
            
            try
            {
                // GetDbConnection returns the connection object the context itself uses, not a new
                // one. Wrapping it in a using here would dispose the context's connection when
                // this method finished.
                var connection = _context.Database.GetDbConnection();
                {
                    // Opens through the context rather than calling Open on the connection, so EF
                    // Core knows the connection state; if the connection is already open, it is
                    // not opened a second time.
                    await _context.Database.OpenConnectionAsync();
                    // Only the command is disposed at the end of this block. The connection stays
                    // open afterwards.
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetDepartments";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        // The id filter is sent as DBNull through the four-argument AddParameter
                        // overload, so no single department id is passed to the procedure.
                        AddParameter(command, "@DepartmentId", DbType.Int32, null);
                        // A null isActive boxes to null and the helper turns it into DBNull, while
                        // true or false is sent as a bit. Example: passing null sends DBNull;
                        // passing false sends 0.
                        AddParameter(command, "@IsActive", DbType.Boolean, isActive);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Columns are read by position, so the procedure's result must
                                // keep the order id, name, description, active flag, created,
                                // updated. A null name becomes an empty string, a null description
                                // stays null, and a null active flag becomes true. The id and
                                // CreatedAt are read without null checks, so those columns must
                                // always hold values, or the read throws and is rewrapped below.
                                var department = new DepartmentDTO
                                {
                                    DepartmentId = reader.GetInt32(0),
                                    DepartmentName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    IsActive = reader.IsDBNull(3) ? true : reader.GetBoolean(3),
                                    CreatedAt = reader.GetDateTime(4),
                                    UpdatedAt = reader.IsDBNull(5) ? null : reader.GetDateTime(5)
                                };
                                // One DTO is added per row, in the order the procedure returns
                                // them; no sorting or de-duplication happens here.
                                departments.Add(department);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The new Exception carries only the procedure name and the original message text.
                // The original exception is not attached as InnerException, so callers see neither
                // its type nor its stack trace, only a message such as "Error executing
                // usp_GetDepartments: " followed by the original text.
                throw new Exception($"Error executing usp_GetDepartments: {ex.Message}");
            }

            return departments;
        }

        /// <summary>
        /// Looks up one department and reads only the first row returned. Any further rows are
        /// ignored, and when there is no row the method falls through to return null.
        /// </summary>
        public async Task<DepartmentDTO?> GetDepartmentByIdAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetDepartmentById";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@DepartmentId", DbType.Int32, id);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            // Returning from inside the using blocks still disposes the reader and
                            // then the command before the DTO reaches the caller.
                            if (await reader.ReadAsync())
                            {
                                return new DepartmentDTO
                                {
                                    DepartmentId = reader.GetInt32(0),
                                    DepartmentName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    IsActive = reader.IsDBNull(3) ? true : reader.GetBoolean(3),
                                    CreatedAt = reader.GetDateTime(4),
                                    UpdatedAt = reader.IsDBNull(5) ? null : reader.GetDateTime(5)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetDepartmentById: {ex.Message}");
            }

            // Reached only when the procedure returned no row at all; a missing department is
            // reported as null, not as an exception.
            return null;
        }

        public async Task<int> SaveDepartmentAsync(CreateDepartmentDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveDepartment";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        // @DepartmentId is a pure output parameter here: no id goes in, and the
                        // procedure must assign one for the method to return a non-zero value.
                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@DepartmentId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(outputParam);

                        // Sizes 100 and 500 fix the declared parameter lengths for name and
                        // description. A null description is sent as DBNull by the sized helper.
                        AddParameter(command, "@DepartmentName", DbType.String, 100, dto.DepartmentName);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);

                        // Output parameter values are filled in only once execution has completed,
                        // which is why the id is read after this await and not before.
                        await command.ExecuteNonQueryAsync();

                        // Example: if the procedure sets @DepartmentId to 12, the method returns
                        // 12; if it leaves the output null, the DBNull check gives 0 instead of
                        // throwing in Convert.ToInt32.
                        return outputParam.Value != DBNull.Value ? Convert.ToInt32(outputParam.Value) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveDepartment: {ex.Message}");
            }
        }

        /// <summary>
        /// Calls the same save procedure as SaveDepartmentAsync, but sends the existing id as an
        /// ordinary input and judges success by the affected-row count rather than by an output id.
        /// </summary>
        public async Task<bool> UpdateDepartmentAsync(UpdateDepartmentDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveDepartment";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@DepartmentId", DbType.Int32, dto.DepartmentId);
                        AddParameter(command, "@DepartmentName", DbType.String, 100, dto.DepartmentName);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);

                        var rowsAffected = await command.ExecuteNonQueryAsync();
                        // ExecuteNonQueryAsync returns the number of rows the procedure reports as
                        // affected. Zero gives false, and so does -1, which SqlClient returns when
                        // the procedure reports no count.
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveDepartment: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes by id and treats at least one reported affected row as success; an id that
        /// matches nothing gives false rather than an exception.
        /// </summary>
        public async Task<bool> DeleteDepartmentAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_DeleteDepartment";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@DepartmentId", DbType.Int32, id);

                        var rowsAffected = await command.ExecuteNonQueryAsync();
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_DeleteDepartment: {ex.Message}");
            }
        }

        // Role operations
        public async Task<List<RoleDTO>> GetRolesAsync(int? departmentId = null, bool? isActive = null)
        {
            // Starts empty, so no matching roles yields an empty list.
            var roles = new List<RoleDTO>();
            
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetRoles";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        // @RoleId is always sent as DBNull. A null departmentId or isActive is
                        // also sent as DBNull, so each filter is passed only when the caller
                        // supplies it.
                        AddParameter(command, "@RoleId", DbType.Int32, null);
                        AddParameter(command, "@DepartmentId", DbType.Int32, departmentId);
                        AddParameter(command, "@IsActive", DbType.Boolean, isActive);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Role rows carry eight columns in fixed order. DepartmentId and
                                // DepartmentName may be null and stay null in the DTO, which lets
                                // a role have no department. A null active flag becomes true and a
                                // null name becomes an empty string, while the id and CreatedAt
                                // must hold values.
                                var role = new RoleDTO
                                {
                                    RoleId = reader.GetInt32(0),
                                    RoleName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    DepartmentId = reader.IsDBNull(3) ? null : reader.GetInt32(3),
                                    DepartmentName = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    IsActive = reader.IsDBNull(5) ? true : reader.GetBoolean(5),
                                    CreatedAt = reader.GetDateTime(6),
                                    UpdatedAt = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                                };
                                // Rows are added in the order the procedure returns them.
                                roles.Add(role);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetRoles: {ex.Message}");
            }

            return roles;
        }

        /// <summary>
        /// Fetches one role and returns null when no row comes back. Only the first row is mapped,
        /// using the same eight-column order as GetRolesAsync.
        /// </summary>
        public async Task<RoleDTO?> GetRoleByIdAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetRoleById";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@RoleId", DbType.Int32, id);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                return new RoleDTO
                                {
                                    RoleId = reader.GetInt32(0),
                                    RoleName = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    DepartmentId = reader.IsDBNull(3) ? null : reader.GetInt32(3),
                                    DepartmentName = reader.IsDBNull(4) ? null : reader.GetString(4),
                                    IsActive = reader.IsDBNull(5) ? true : reader.GetBoolean(5),
                                    CreatedAt = reader.GetDateTime(6),
                                    UpdatedAt = reader.IsDBNull(7) ? null : reader.GetDateTime(7)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetRoleById: {ex.Message}");
            }

            // Reached only when the reader had no first row.
            return null;
        }

        /// <summary>
        /// Creates a role with the same output-id pattern as SaveDepartmentAsync. Any null field on
        /// the DTO, such as a missing department, is sent as DBNull by the helpers.
        /// </summary>
        public async Task<int> SaveRoleAsync(CreateRoleDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveRole";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@RoleId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.Output;
                        // The output parameter is added before the inputs. Since parameters are
                        // passed by name, this order only matters if a provider binds by position.
                        command.Parameters.Add(outputParam);

                        AddParameter(command, "@RoleName", DbType.String, 100, dto.RoleName);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        AddParameter(command, "@DepartmentId", DbType.Int32, dto.DepartmentId);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);

                        await command.ExecuteNonQueryAsync();

                        // Example: a new role that the procedure numbers 5 returns 5; a DBNull
                        // output returns 0, which callers can treat as "not created".
                        return outputParam.Value != DBNull.Value ? Convert.ToInt32(outputParam.Value) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveRole: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends the role id as input to the same save procedure used for creation and reports
        /// whether any row was affected.
        /// </summary>
        public async Task<bool> UpdateRoleAsync(UpdateRoleDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveRole";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@RoleId", DbType.Int32, dto.RoleId);
                        AddParameter(command, "@RoleName", DbType.String, 100, dto.RoleName);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        AddParameter(command, "@DepartmentId", DbType.Int32, dto.DepartmentId);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);

                        var rowsAffected = await command.ExecuteNonQueryAsync();
                        // A count of zero or -1 both give false, so this can be false even when
                        // the procedure ran without error.
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveRole: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes one role by id; success means the procedure reported at least one affected row.
        /// </summary>
        public async Task<bool> DeleteRoleAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_DeleteRole";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@RoleId", DbType.Int32, id);

                        var rowsAffected = await command.ExecuteNonQueryAsync();
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_DeleteRole: {ex.Message}");
            }
        }

        // Grade scale operations
        public async Task<List<GradeDescriptorDTO>> GetDescriptorsAsync()
        {
            // Starts empty, so no descriptor rows give an empty list.
            var descriptors = new List<GradeDescriptorDTO>();
            
            try
            {
                // This method uses the declaration form of using, so the command and reader stay
                // alive until the method returns, covering the grouping and sorting below.
                var connection = _context.Database.GetDbConnection();
                await _context.Database.OpenConnectionAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetGradeDescriptors";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                
                // Each row combines one descriptor with at most one remark. A descriptor with
                // several remarks therefore arrives on several rows, and one with no remarks
                // arrives once with a null remark id.
                using var reader = await command.ExecuteReaderAsync();
                // The dictionary, keyed by descriptor id, merges the repeated rows of one
                // descriptor into a single DTO.
                var descriptorDict = new Dictionary<int, GradeDescriptorDTO>();
                
                while (await reader.ReadAsync())
                {
                    var descriptorId = reader.GetInt32(0);
                    
                    // Only the first row seen for a descriptor sets its fields. Later rows with
                    // the same id only add remarks, so any differing descriptor values on those
                    // rows are ignored.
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
                        // Each new descriptor starts with an empty Remarks list, so the remark
                        // step below can always add to it.
                        descriptorDict[descriptorId] = descriptor;
                    }
                    
                    // Add remark if exists
                    if (!reader.IsDBNull(8)) // RemarkId column
                    {
                        // A null in column 8 marks a descriptor row without a remark, so no empty
                        // remark is created. Null remark marks become 0, null text becomes an
                        // empty string and a null active flag becomes true.
                        var remark = new GradeRemarkDTO
                        {
                            RemarkId = reader.GetInt32(8),
                            DescriptorId = descriptorId,
                            MinMark = reader.IsDBNull(9) ? 0 : reader.GetDecimal(9),
                            MaxMark = reader.IsDBNull(10) ? 0 : reader.GetDecimal(10),
                            RemarkText = reader.IsDBNull(11) ? string.Empty : reader.GetString(11),
                            IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12)
                        };
                        // Example: the rows (1, remark 10), (1, remark 11), (2, no remark) produce
                        // descriptor 1 with remarks 10 and 11, and descriptor 2 with an empty
                        // list.
                        descriptorDict[descriptorId].Remarks.Add(remark);
                    }
                }
                
                // Descriptors are ordered by SortOrder. OrderBy is stable, so descriptors with
                // equal SortOrder keep the order in which they first appeared in the rows.
                descriptors = descriptorDict.Values
                    .OrderBy(d => d.SortOrder)
                    .Select(d => {
                        // Replaces each descriptor's remark list in place with a copy sorted by
                        // MinMark. Example: remarks starting at 70, 40 and 55 come out as 40, 55,
                        // 70, whatever order the rows had.
                        d.Remarks = d.Remarks.OrderBy(r => r.MinMark).ToList();
                        return d;
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the message names the action rather than the
                // procedure.
                throw new Exception($"Error getting descriptors: {ex.Message}");
            }
            
            // Holds the sorted list when the read succeeds, or the initial empty list when there
            // were no rows.
            return descriptors;
        }

        /// <summary>
        /// Loads one descriptor with its remarks. Unlike the other by-id lookups, it never returns
        /// null: when no row comes back, the caller receives a new GradeDescriptorDTO with default
        /// values.
        /// </summary>
        public async Task<GradeDescriptorDTO> GetDescriptorByIdAsync(int descriptorId)
        {
            // This default instance is what an unknown id returns, because it is replaced only
            // inside the read loop.
            var descriptor = new GradeDescriptorDTO();
            
            try
            {
                var connection = _context.Database.GetDbConnection();
                await _context.Database.OpenConnectionAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_GetDescriptorById";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                
                // The parameter is built inline. The result is the same as the unsized
                // AddParameter helper would give for a non-null int.
                var param = command.CreateParameter();
                param.ParameterName = "@DescriptorId";
                param.DbType = System.Data.DbType.Int32;
                param.Value = descriptorId;
                command.Parameters.Add(param);
                
                using var reader = await command.ExecuteReaderAsync();
                // Tracks whether the descriptor fields have been taken yet, because every row of
                // the result repeats them.
                var descriptorLoaded = false;
                
                while (await reader.ReadAsync())
                {
                    // Descriptor fields come from the first row only; every row, including the
                    // first, may add one remark.
                    if (!descriptorLoaded)
                    {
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
                        // Set once, so later rows skip straight to the remark step.
                        descriptorLoaded = true;
                    }
                    
                    // Add remark if exists
                    if (!reader.IsDBNull(8))
                    {
                        // The remark's DescriptorId comes from the method argument rather than
                        // from the row, so it always matches the requested id.
                        var remark = new GradeRemarkDTO
                        {
                            RemarkId = reader.GetInt32(8),
                            DescriptorId = descriptorId,
                            MinMark = reader.IsDBNull(9) ? 0 : reader.GetDecimal(9),
                            MaxMark = reader.IsDBNull(10) ? 0 : reader.GetDecimal(10),
                            RemarkText = reader.IsDBNull(11) ? string.Empty : reader.GetString(11),
                            IsActive = reader.IsDBNull(12) ? true : reader.GetBoolean(12)
                        };
                        // Remarks keep the row order from the procedure; unlike
                        // GetDescriptorsAsync, this method does not sort them by MinMark.
                        descriptor.Remarks.Add(remark);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error getting descriptor by ID: {ex.Message}");
            }
            
            // Returns the loaded descriptor, or the default instance created at the top when the
            // reader had no rows.
            return descriptor;
        }

        /// <summary>
        /// Deletes a descriptor. Success depends on the first column of the first row that the
        /// procedure selects, not on an affected-row count.
        /// </summary>
        public async Task<bool> DeleteDescriptorAsync(int descriptorId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                await _context.Database.OpenConnectionAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_DeleteDescriptor";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                
                var param = command.CreateParameter();
                param.ParameterName = "@DescriptorId";
                param.DbType = System.Data.DbType.Int32;
                param.Value = descriptorId;
                command.Parameters.Add(param);
                
                // ExecuteScalarAsync returns null when the procedure selects no rows, which the
                // check below turns into false.
                var result = await command.ExecuteScalarAsync();
                // Example: a scalar of 1 gives true and 0 gives false. A DBNull scalar is not
                // caught by the null check, and Convert.ToInt32 throws on it, so that case
                // surfaces as a rewrapped exception.
                return result != null && Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads active remarks for one descriptor with inline SQL instead of a procedure. The
        /// filter to active rows and the ordering by MinMark both happen in the query.
        /// </summary>
        public async Task<List<GradeRemarkDTO>> GetRemarksByDescriptorAsync(int descriptorId)
        {
            var remarks = new List<GradeRemarkDTO>();
            
            try
            {
                var connection = _context.Database.GetDbConnection();
                await _context.Database.OpenConnectionAsync();
                using var command = connection.CreateCommand();
                // The descriptor id is bound as a parameter, not joined into the SQL text. Because
                // the query selects every column and the mapping reads by position, the mapping
                // depends on the table's column order: RemarkId, DescriptorId, MinMark, MaxMark,
                // RemarkText, IsActive. Adding or reordering columns changes what each position
                // reads.
                command.CommandText = "SELECT * FROM sch_GradeRemark WHERE DescriptorId = @DescriptorId AND IsActive = 1 ORDER BY MinMark";
                command.CommandType = System.Data.CommandType.Text;
                
                var param = command.CreateParameter();
                param.ParameterName = "@DescriptorId";
                param.DbType = System.Data.DbType.Int32;
                param.Value = descriptorId;
                command.Parameters.Add(param);
                
                using var reader = await command.ExecuteReaderAsync();
                // Rows arrive already sorted by MinMark, so they are appended without further
                // ordering.
                while (await reader.ReadAsync())
                {
                    // MinMark, MaxMark and IsActive are read without null checks, so those columns
                    // must always hold values; only RemarkText may be null, and it becomes an
                    // empty string.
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
        /// Deletes one remark by id; success is a positive scalar selected by the procedure.
        /// </summary>
        public async Task<bool> DeleteRemarkAsync(int remarkId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                await _context.Database.OpenConnectionAsync();
                using var command = connection.CreateCommand();
                command.CommandText = "asstsp_DeleteRemark";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                
                var param = command.CreateParameter();
                param.ParameterName = "@RemarkId";
                param.DbType = System.Data.DbType.Int32;
                param.Value = remarkId;
                command.Parameters.Add(param);
                
                // No rows gives null and so false; a positive number gives true.
                var result = await command.ExecuteScalarAsync();
                return result != null && Convert.ToInt32(result) > 0;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error deleting remark: {ex.Message}");
            }
        }

        /// <summary>
        /// Inserts a descriptor and returns the id the procedure selects as a scalar. IsActive and
        /// the descriptor's remarks are not passed, so inserting remarks needs separate calls.
        /// </summary>
        public async Task<int> InsertDescriptorAsync(GradeDescriptorDTO descriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_InsertDescriptor";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        // Grade is declared with size 5 here, while the grade-scale methods
                        // declare it with size 10.
                        AddParameter(command, "@Grade", DbType.String, 5, descriptor.Grade);
                        AddParameter(command, "@DescriptorName", DbType.String, 50, descriptor.DescriptorName);
                        AddParameter(command, "@GradeLevel", DbType.String, 50, descriptor.GradeLevel);
                        // Both marks go through AddDecimalParameter, so they are declared with
                        // precision 5 and scale 2.
                        AddDecimalParameter(command, "@MinMark", descriptor.MinMark);
                        AddDecimalParameter(command, "@MaxMark", descriptor.MaxMark);
                        AddParameter(command, "@SortOrder", DbType.Int32, descriptor.SortOrder);

                        // Convert.ToInt32 turns a null scalar (no rows selected) into 0, so a 0
                        // return means no id came back.
                        var result = await command.ExecuteScalarAsync();
                        return Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates every descriptor field, including IsActive, and treats a positive scalar as
        /// success.
        /// </summary>
        public async Task<bool> UpdateDescriptorAsync(GradeDescriptorDTO descriptor)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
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

                        // There is no separate null check here: a null scalar converts to 0 and
                        // gives false.
                        var result = await command.ExecuteScalarAsync();
                        return Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating descriptor: {ex.Message}");
            }
        }

        /// <summary>
        /// Inserts one remark under the descriptor given by remark.DescriptorId and returns the id
        /// the procedure selects.
        /// </summary>
        public async Task<int> InsertRemarkAsync(GradeRemarkDTO remark)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_InsertRemark";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@DescriptorId", DbType.Int32, remark.DescriptorId);
                        AddDecimalParameter(command, "@MinMark", remark.MinMark);
                        AddDecimalParameter(command, "@MaxMark", remark.MaxMark);
                        // RemarkText is declared with size 200, and a null text is sent as DBNull.
                        AddParameter(command, "@RemarkText", DbType.String, 200, remark.RemarkText);
                        AddParameter(command, "@IsActive", DbType.Boolean, remark.IsActive);

                        // As with descriptors, a null scalar converts to 0, so 0 means no id came
                        // back.
                        var result = await command.ExecuteScalarAsync();
                        return Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error inserting remark: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates a remark by its id, and may also move it to another descriptor through
        /// DescriptorId; success is a positive scalar.
        /// </summary>
        public async Task<bool> UpdateRemarkAsync(GradeRemarkDTO remark)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_UpdateRemark";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        AddParameter(command, "@RemarkId", DbType.Int32, remark.RemarkId);
                        AddParameter(command, "@DescriptorId", DbType.Int32, remark.DescriptorId);
                        AddDecimalParameter(command, "@MinMark", remark.MinMark);
                        AddDecimalParameter(command, "@MaxMark", remark.MaxMark);
                        AddParameter(command, "@RemarkText", DbType.String, 200, remark.RemarkText);
                        AddParameter(command, "@IsActive", DbType.Boolean, remark.IsActive);

                        var result = await command.ExecuteScalarAsync();
                        // A null scalar gives 0 and so false.
                        return Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error updating remark: {ex.Message}");
            }
        }

        // Grade Scale methods using stored procedures
        public async Task<List<AdminGradeScaleDTO>> GetGradeScalesAsync(GradeScaleFilterDTO filter)
        {
            // Lists grade scales, narrowed by the optional filter. Each blank filter value becomes
            // DBNull.
            var results = new List<AdminGradeScaleDTO>();
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetGradeScales";
                        command.CommandType = CommandType.StoredProcedure;

                        var param1 = command.CreateParameter();
                        param1.ParameterName = "@GradeLevel";
                        param1.DbType = DbType.String;
                        param1.Size = 50;
                        // Both a null filter object and a null, empty or whitespace-only
                        // GradeLevel become DBNull; any other text is sent unchanged, including
                        // its surrounding spaces.
                        param1.Value = !string.IsNullOrWhiteSpace(filter?.GradeLevel) ? filter.GradeLevel : DBNull.Value;
                        command.Parameters.Add(param1);

                        var param2 = command.CreateParameter();
                        param2.ParameterName = "@LevelType";
                        param2.DbType = DbType.String;
                        param2.Size = 50;
                        // LevelType follows the same rule, with the same declared size of 50.
                        param2.Value = !string.IsNullOrWhiteSpace(filter?.LevelType) ? filter.LevelType : DBNull.Value;
                        command.Parameters.Add(param2);

                        var param3 = command.CreateParameter();
                        param3.ParameterName = "@Grade";
                        param3.DbType = DbType.String;
                        // Size 10 matches the grade column, so a grade such as A+ is sent whole.
                        param3.Size = 10;
                        param3.Value = !string.IsNullOrWhiteSpace(filter?.Grade) ? filter.Grade : DBNull.Value;
                        command.Parameters.Add(param3);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // List rows carry six columns. The grade scale's Remark is not
                                // read here, only in GetGradeScaleByIdAsync. Null marks become 0,
                                // null text becomes an empty string, and GradeId must always hold
                                // a value.
                                results.Add(new AdminGradeScaleDTO
                                {
                                    GradeId = reader.GetInt32(0),
                                    Grade = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    MinMark = reader.IsDBNull(2) ? 0 : reader.GetDecimal(2),
                                    MaxMark = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3),
                                    GradeLevel = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                                    Descriptor = reader.IsDBNull(5) ? string.Empty : reader.GetString(5)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the procedure, as in the other grade-scale methods.
                throw new Exception($"Error executing asstsp_GetGradeScales: {ex.Message}");
            }
            return results;
        }

        /// <summary>
        /// Loads one grade scale, including its Remark, and returns null when no row comes back.
        /// </summary>
        public async Task<AdminGradeScaleDTO?> GetGradeScaleByIdAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetGradeScaleById";
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@GradeId";
                        param.DbType = DbType.Int32;
                        param.Value = id;
                        command.Parameters.Add(param);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            // Only the first row is used. This mapping reads seven columns, one
                            // more than the list mapping.
                            if (await reader.ReadAsync())
                            {
                                return new AdminGradeScaleDTO
                                {
                                    GradeId = reader.GetInt32(0),
                                    Grade = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    MinMark = reader.IsDBNull(2) ? 0 : reader.GetDecimal(2),
                                    MaxMark = reader.IsDBNull(3) ? 0 : reader.GetDecimal(3),
                                    GradeLevel = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                                    Descriptor = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
                                    Remark = reader.IsDBNull(6) ? string.Empty : reader.GetString(6)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetGradeScaleById: {ex.Message}");
            }
            // Reached only when there was no row.
            return null;
        }

        public async Task<int> CreateGradeScaleAsync(CreateAdminGradeScaleDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_InsertGradeScale";
                        command.CommandType = CommandType.StoredProcedure;

                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@GradeId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.Output;
                        command.Parameters.Add(outputParam);

                        // Grade is sent with size 10, as in the list filter, so a grade such as A+
                        // is sent whole. Marks use precision 5, scale 2, so the largest mark is
                        // 999.99.
                        var p1 = command.CreateParameter(); p1.ParameterName = "@Grade"; p1.DbType = DbType.String; p1.Size = 10; p1.Value = dto.Grade; command.Parameters.Add(p1);
                        var p2 = command.CreateParameter(); p2.ParameterName = "@MinMark"; p2.DbType = DbType.Decimal; p2.Precision = 5; p2.Scale = 2; p2.Value = dto.MinMark; command.Parameters.Add(p2);
                        var p3 = command.CreateParameter(); p3.ParameterName = "@MaxMark"; p3.DbType = DbType.Decimal; p3.Precision = 5; p3.Scale = 2; p3.Value = dto.MaxMark; command.Parameters.Add(p3);
                        // GradeLevel and Descriptor are declared with size 50 and Remark with size
                        // 200. Values are assigned directly, without the null-to-DBNull conversion
                        // that the AddParameter helpers apply.
                        var p4 = command.CreateParameter(); p4.ParameterName = "@GradeLevel"; p4.DbType = DbType.String; p4.Size = 50; p4.Value = dto.GradeLevel; command.Parameters.Add(p4);
                        var p5 = command.CreateParameter(); p5.ParameterName = "@Descriptor"; p5.DbType = DbType.String; p5.Size = 50; p5.Value = dto.Descriptor; command.Parameters.Add(p5);
                        var p6 = command.CreateParameter(); p6.ParameterName = "@Remark"; p6.DbType = DbType.String; p6.Size = 200; p6.Value = dto.Remark; command.Parameters.Add(p6);

                        // The output id becomes readable only after this call completes.
                        await command.ExecuteNonQueryAsync();
                        // Example: an insert that the procedure numbers 31 returns 31.
                        return outputParam.Value != DBNull.Value ? Convert.ToInt32(outputParam.Value) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_InsertGradeScale: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends the id and every field as inputs; success is a positive scalar selected by the
        /// procedure, not the affected-row count.
        /// </summary>
        public async Task<bool> UpdateGradeScaleAsync(UpdateAdminGradeScaleDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_UpdateGradeScale";
                        command.CommandType = CommandType.StoredProcedure;

                        // @GradeId is an ordinary input here, unlike the output parameter with the
                        // same name in CreateGradeScaleAsync.
                        var p1 = command.CreateParameter(); p1.ParameterName = "@GradeId"; p1.DbType = DbType.Int32; p1.Value = dto.GradeId; command.Parameters.Add(p1);
                        var p2 = command.CreateParameter(); p2.ParameterName = "@Grade"; p2.DbType = DbType.String; p2.Size = 10; p2.Value = dto.Grade; command.Parameters.Add(p2);
                        var p3 = command.CreateParameter(); p3.ParameterName = "@MinMark"; p3.DbType = DbType.Decimal; p3.Precision = 5; p3.Scale = 2; p3.Value = dto.MinMark; command.Parameters.Add(p3);
                        var p4 = command.CreateParameter(); p4.ParameterName = "@MaxMark"; p4.DbType = DbType.Decimal; p4.Precision = 5; p4.Scale = 2; p4.Value = dto.MaxMark; command.Parameters.Add(p4);
                        var p5 = command.CreateParameter(); p5.ParameterName = "@GradeLevel"; p5.DbType = DbType.String; p5.Size = 50; p5.Value = dto.GradeLevel; command.Parameters.Add(p5);
                        var p6 = command.CreateParameter(); p6.ParameterName = "@Descriptor"; p6.DbType = DbType.String; p6.Size = 50; p6.Value = dto.Descriptor; command.Parameters.Add(p6);
                        var p7 = command.CreateParameter(); p7.ParameterName = "@Remark"; p7.DbType = DbType.String; p7.Size = 200; p7.Value = dto.Remark; command.Parameters.Add(p7);

                        var result = await command.ExecuteScalarAsync();
                        // No rows selected (null) gives false; a positive value gives true.
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_UpdateGradeScale: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes one grade scale by id, with the same scalar success rule as the other
        /// grade-scale writes.
        /// </summary>
        public async Task<bool> DeleteGradeScaleAsync(int id)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_DeleteGradeScale";
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@GradeId";
                        param.DbType = DbType.Int32;
                        param.Value = id;
                        command.Parameters.Add(param);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_DeleteGradeScale: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the choices for the grade-scale filters. It returns three sorted, de-duplicated
        /// lists, each headed by "All".
        /// </summary>
        public async Task<Dictionary<string, List<string>>> GetFilterOptionsAsync()
        {
            // All three keys exist before the query runs, so a successful call always returns
            // GradeLevels, LevelTypes and Grades, even when the procedure returns no rows.
            var options = new Dictionary<string, List<string>>
            {
                ["GradeLevels"] = new List<string>(),
                ["LevelTypes"] = new List<string>(),
                ["Grades"] = new List<string>()
            };

            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetFilterOptions";
                        command.CommandType = CommandType.StoredProcedure;

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Each row holds a value in column 0 and its option type in column
                                // 1. Nulls become empty strings, so the check below can skip them.
                                var value = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                                var optionType = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);

                                // Rows with an empty value or an empty type are dropped.
                                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(optionType))
                                {
                                    // Only the three exact, case-sensitive type names are used;
                                    // any other type is ignored. Contains keeps each value once
                                    // per list, comparing case-sensitively, so "a" and "A" would
                                    // both be kept.
                                    if (optionType == "GradeLevel" && !options["GradeLevels"].Contains(value))
                                        options["GradeLevels"].Add(value);
                                    else if (optionType == "LevelType" && !options["LevelTypes"].Contains(value))
                                        options["LevelTypes"].Add(value);
                                    else if (optionType == "Grade" && !options["Grades"].Contains(value))
                                        options["Grades"].Add(value);
                                }
                            }
                        }
                    }
                }
                
                // Sort uses the current culture's string comparison, so grades are ordered as
                // text, not as numbers. Example: "10" sorts before "9".
                options["GradeLevels"].Sort();
                options["LevelTypes"].Sort();
                options["Grades"].Sort();

                // "All" is inserted after sorting, so it always stays first. Example: the rows
                // ("B","Grade"), ("A","Grade"), ("A","Grade") give Grades = All, A, B.
                options["GradeLevels"].Insert(0, "All");
                options["LevelTypes"].Insert(0, "All");
                options["Grades"].Insert(0, "All");
                
                // Returned from inside the try block, so the sorted lists are handed out only when
                // the read and sort both succeed.
                return options;
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetFilterOptions: {ex.Message}");
            }
        }

        public async Task<int> SaveRemarkAsync(GradeRemarkDTO remark)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_InsertRemark";
                        command.CommandType = CommandType.StoredProcedure;

                        var p1 = command.CreateParameter();
                        p1.ParameterName = "@DescriptorId";
                        p1.DbType = DbType.Int32;
                        p1.Value = remark.DescriptorId;
                        command.Parameters.Add(p1);

                        AddDecimalParameter(command, "@MinMark", remark.MinMark);
                        AddDecimalParameter(command, "@MaxMark", remark.MaxMark);
                        AddParameter(command, "@RemarkText", DbType.String, 200, remark.RemarkText);
                        AddParameter(command, "@IsActive", DbType.Boolean, remark.IsActive);

                        var result = await command.ExecuteScalarAsync();
                        // Convert.ToInt32 gives 0 for a null scalar.
                        return Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_InsertRemark: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds a parameter with a declared size, used for strings. A null value, including a
        /// nullable value type that is null, is sent as DBNull, so the parameter still reaches the
        /// procedure with a SQL NULL.
        /// </summary>
        private void AddParameter(DbCommand command, string name, DbType type, int size, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Size = size;
            // Example: a null Description becomes DBNull with size 500, and a non-null string is
            // sent as is with the size given by the caller.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// The unsized overload sends a null value as DBNull, as the sized one does.
        /// </summary>
        private void AddParameter(DbCommand command, string name, DbType type, object value)
        {
            // Overload resolution picks this version whenever four arguments are passed. Callers
            // use it for Int32, Boolean and DateTime values, where no size is needed.
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private void AddDecimalParameter(DbCommand command, string name, decimal value)
        {
            // Every mark parameter built here gets precision 5 and scale 2, the same as the inline
            // mark parameters in the grade-scale and comment methods. The value is a non-nullable
            // decimal, so no DBNull handling is needed.
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Decimal;
            parameter.Precision = 5;
            parameter.Scale = 2;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        // Subject operations
        public async Task<List<SubjectCategoryDTO>> GetSubjectsAsync()
        {
            // Starts empty, so no subjects gives an empty list.
            var subjects = new List<SubjectCategoryDTO>();
            
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetSubjects";
                        command.CommandType = CommandType.StoredProcedure;

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // Only the id, code and name come from the row. Level,
                                // IsCompulsory and IsActive are the fixed values "N/A", false and
                                // true for every subject, whatever is stored.
                                subjects.Add(new SubjectCategoryDTO
                                {
                                    SubjectId = reader.GetInt32(0),
                                    SubjectCode = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    SubjectName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Level = "N/A",
                                    IsCompulsory = false,
                                    IsActive = true
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetSubjects: {ex.Message}");
            }

            // Subjects keep the procedure's row order.
            return subjects;
        }

        /// <summary>
        /// Fetches one subject with the same three-column mapping and fixed extra values as
        /// GetSubjectsAsync, and returns null when there is no row.
        /// </summary>
        public async Task<SubjectCategoryDTO?> GetSubjectByIdAsync(int subjectId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetSubjectById";
                        command.CommandType = CommandType.StoredProcedure;

                        // No DbType is set on this parameter, so the provider infers it from the
                        // boxed int value.
                        var param = command.CreateParameter();
                        param.ParameterName = "@SubjectId";
                        param.Value = subjectId;
                        command.Parameters.Add(param);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                return new SubjectCategoryDTO
                                {
                                    SubjectId = reader.GetInt32(0),
                                    SubjectCode = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    SubjectName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Level = "N/A",
                                    IsCompulsory = false,
                                    IsActive = true
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetSubjectById: {ex.Message}");
            }

            // Reached only when no row came back.
            return null;
        }

        public async Task<bool> SaveSubjectAsync(LanvoVik.DTOs.Admin.SubjectCategoryDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_SaveSubject";
                        command.CommandType = CommandType.StoredProcedure;

                        // Output param SubjectId
                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@SubjectId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.InputOutput;
                        // An id of 0 and an existing id are both sent as values, because the
                        // direction is InputOutput rather than Output.
                        outputParam.Value = dto.SubjectId;
                        command.Parameters.Add(outputParam);

                        var param2 = command.CreateParameter();
                        param2.ParameterName = "@SubjectCode";
                        param2.DbType = DbType.String;
                        param2.Size = 20;
                        // The cast to object lets ?? combine a string with DBNull, so a null code
                        // is sent as DBNull.
                        param2.Value = dto.SubjectCode ?? (object)DBNull.Value;
                        command.Parameters.Add(param2);

                        var param3 = command.CreateParameter();
                        param3.ParameterName = "@SubjectName";
                        param3.DbType = DbType.String;
                        param3.Size = 100;
                        // The name follows the same null rule, with a declared size of 100.
                        param3.Value = dto.SubjectName ?? (object)DBNull.Value;
                        command.Parameters.Add(param3);

                        await command.ExecuteNonQueryAsync();
                        
                        // Update DTO with the returned ID
                        if (outputParam.Value != DBNull.Value)
                        {
                            // Example: a new subject sent with SubjectId 0, which the procedure
                            // sets to 15, leaves dto.SubjectId at 15. A DBNull output leaves the
                            // id that was sent.
                            dto.SubjectId = Convert.ToInt32(outputParam.Value);
                        }
                        
                        // Success is judged only by the id being positive, so an update of an
                        // existing subject returns true whenever its id comes back above 0.
                        return dto.SubjectId > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_SaveSubject: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes one subject; success is a positive scalar selected by the procedure.
        /// </summary>
        public async Task<bool> DeleteSubjectAsync(int subjectId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_DeleteSubject";
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@SubjectId";
                        param.DbType = DbType.Int32;
                        param.Value = subjectId;
                        command.Parameters.Add(param);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_DeleteSubject: {ex.Message}");
            }
        }

        // Holiday operations
        public async Task<List<HolidayDTO>> GetHolidaysAsync(HolidayFilterDTO? filter = null)
        {
            // Starts empty, so no matching holidays gives an empty list.
            var holidays = new List<HolidayDTO>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetHolidays";
                        command.CommandType = CommandType.StoredProcedure;

                        // @HolidayId is always DBNull here. Type, IsActive and Year come from the
                        // filter and become DBNull when either the filter or the value is null.
                        AddParameter(command, "@HolidayId", DbType.Int32, null);
                        AddParameter(command, "@Type", DbType.String, 50, filter?.Type);
                        AddParameter(command, "@IsActive", DbType.Boolean, filter?.IsActive);
                        AddParameter(command, "@Year", DbType.Int32, filter?.Year);
                        // Both include flags become true when no filter is given or a flag is
                        // null, so past and upcoming holidays are both requested unless the caller
                        // sets one to false.
                        AddParameter(command, "@IncludePast", DbType.Boolean, filter?.IncludePast ?? true);
                        AddParameter(command, "@IncludeUpcoming", DbType.Boolean, filter?.IncludeUpcoming ?? true);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                // List rows carry eleven columns. Status and DaysUntil, which
                                // default to an empty string and 0, are read only here and not in
                                // GetHolidayByIdAsync. StartDate, EndDate and CreatedAt are read
                                // without null checks, so they must hold values.
                                var holiday = new HolidayDTO
                                {
                                    Id = reader.GetInt32(0),
                                    Title = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    StartDate = reader.GetDateTime(3),
                                    EndDate = reader.GetDateTime(4),
                                    Type = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
                                    IsActive = reader.IsDBNull(6) ? true : reader.GetBoolean(6),
                                    CreatedAt = reader.GetDateTime(7),
                                    UpdatedAt = reader.IsDBNull(8) ? null : reader.GetDateTime(8),
                                    Status = reader.IsDBNull(9) ? string.Empty : reader.GetString(9),
                                    DaysUntil = reader.IsDBNull(10) ? 0 : reader.GetInt32(10)
                                };
                                holidays.Add(holiday);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetHolidays: {ex.Message}");
            }

            // Holidays keep the procedure's row order.
            return holidays;
        }

        /// <summary>
        /// Fetches one holiday by id and maps nine columns. Status and DaysUntil are not set by
        /// this mapping.
        /// </summary>
        public async Task<HolidayDTO?> GetHolidayByIdAsync(int holidayId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetHolidayById";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@HolidayId", DbType.Int32, holidayId);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                return new HolidayDTO
                                {
                                    Id = reader.GetInt32(0),
                                    Title = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Description = reader.IsDBNull(2) ? null : reader.GetString(2),
                                    StartDate = reader.GetDateTime(3),
                                    EndDate = reader.GetDateTime(4),
                                    Type = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
                                    IsActive = reader.IsDBNull(6) ? true : reader.GetBoolean(6),
                                    CreatedAt = reader.GetDateTime(7),
                                    UpdatedAt = reader.IsDBNull(8) ? null : reader.GetDateTime(8)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetHolidayById: {ex.Message}");
            }

            // Reached only when no row came back.
            return null;
        }

        public async Task<int> SaveHolidayAsync(CreateHolidayDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveHoliday";
                        command.CommandType = CommandType.StoredProcedure;

                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@HolidayId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.Output;
                        outputParam.Value = 0;
                        command.Parameters.Add(outputParam);

                        AddParameter(command, "@Title", DbType.String, 200, dto.Title);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        // Dates go through the unsized helper as DateTime, so no length is
                        // declared.
                        AddParameter(command, "@StartDate", DbType.DateTime, dto.StartDate);
                        AddParameter(command, "@EndDate", DbType.DateTime, dto.EndDate);
                        AddParameter(command, "@Type", DbType.String, 50, dto.Type);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);
                        // CreatedBy and UpdatedBy are always sent as DBNull; this method passes no
                        // user name.
                        AddParameter(command, "@CreatedBy", DbType.String, 100, null);
                        AddParameter(command, "@UpdatedBy", DbType.String, 100, null);

                        await command.ExecuteNonQueryAsync();

                        // Example: a holiday the procedure numbers 8 returns 8.
                        return outputParam.Value != DBNull.Value ? Convert.ToInt32(outputParam.Value) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveHoliday: {ex.Message}");
            }
        }

        /// <summary>
        /// Updates a holiday through the same save procedure as SaveHolidayAsync, passing the id as
        /// an input, and reports whether any row was affected.
        /// </summary>
        public async Task<bool> UpdateHolidayAsync(UpdateHolidayDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_SaveHoliday";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@HolidayId", DbType.Int32, dto.Id);
                        AddParameter(command, "@Title", DbType.String, 200, dto.Title);
                        AddParameter(command, "@Description", DbType.String, 500, dto.Description);
                        AddParameter(command, "@StartDate", DbType.DateTime, dto.StartDate);
                        AddParameter(command, "@EndDate", DbType.DateTime, dto.EndDate);
                        AddParameter(command, "@Type", DbType.String, 50, dto.Type);
                        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);
                        AddParameter(command, "@CreatedBy", DbType.String, 100, null);
                        AddParameter(command, "@UpdatedBy", DbType.String, 100, null);

                        var rowsAffected = await command.ExecuteNonQueryAsync();
                        // Zero or -1 affected rows both give false.
                        return rowsAffected > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_SaveHoliday: {ex.Message}");
            }
        }

        public async Task<bool> DeleteHolidayAsync(int holidayId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_DeleteHoliday";
                        command.CommandType = CommandType.StoredProcedure;

                        AddParameter(command, "@HolidayId", DbType.Int32, holidayId);
                        AddParameter(command, "@DeletedBy", DbType.String, 100, null);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_DeleteHoliday: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the holiday type names. A null type becomes an empty string and is kept, so the
        /// list always has one entry per row and may contain blanks or repeats.
        /// </summary>
        public async Task<List<string>> GetHolidayTypesAsync()
        {
            var types = new List<string>();

            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "usp_GetHolidayTypes";
                        command.CommandType = CommandType.StoredProcedure;

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            while (await reader.ReadAsync())
                            {
                                types.Add(reader.IsDBNull(0) ? string.Empty : reader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing usp_GetHolidayTypes: {ex.Message}");
            }

            return types;
        }

        // Comments
        public async Task<List<AdminCommentDTO>> GetCommentsAsync(string? academicYear = null, string? term = null)
        {
            // Starts empty, so no matching comments gives an empty list.
            var comments = new List<AdminCommentDTO>();
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetComments";
                        command.CommandType = CommandType.StoredProcedure;

                        var param1 = command.CreateParameter();
                        param1.ParameterName = "@AcademicYear";
                        param1.DbType = DbType.String;
                        param1.Size = 20;
                        // A null, empty or whitespace-only academic year is sent as DBNull, and so
                        // is such a term on the next parameter; other values are sent unchanged.
                        param1.Value = !string.IsNullOrWhiteSpace(academicYear) ? academicYear : DBNull.Value;
                        command.Parameters.Add(param1);

                        var param2 = command.CreateParameter();
                        param2.ParameterName = "@Term";
                        param2.DbType = DbType.String;
                        param2.Size = 50;
                        param2.Value = !string.IsNullOrWhiteSpace(term) ? term : DBNull.Value;
                        command.Parameters.Add(param2);

                        // This using declaration sits inside the command's using block, so the
                        // reader is disposed when that block ends.
                        using var reader = await command.ExecuteReaderAsync();
                        while (await reader.ReadAsync())
                        {
                            var c = new AdminCommentDTO();
                            // Columns are matched by name, so their order does not matter. Unknown
                            // columns are skipped, a missing column leaves the DTO's default, and
                            // the switch compares names case-sensitively.
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string name = reader.GetName(i);
                                object val = reader.GetValue(i);
                                switch (name)
                                {
                                    case "CommentId": c.CommentId = val != DBNull.Value ? Convert.ToInt32(val) : 0; break;
                                    case "AcademicYear": c.AcademicYear = val != DBNull.Value ? val.ToString() ?? string.Empty : string.Empty; break;
                                    case "Term": c.Term = val != DBNull.Value ? val.ToString() ?? string.Empty : string.Empty; break;
                                    case "Class": c.Class = val != DBNull.Value ? val.ToString() ?? string.Empty : string.Empty; break;
                                    case "CommentType": c.CommentType = val != DBNull.Value ? val.ToString() ?? string.Empty : string.Empty; break;
                                    // Convert.ToDecimal accepts any numeric column type. Example:
                                    // an int 50 becomes 50m.
                                    case "MinMark": c.MinMark = val != DBNull.Value ? Convert.ToDecimal(val) : 0m; break;
                                    case "MaxMark": c.MaxMark = val != DBNull.Value ? Convert.ToDecimal(val) : 0m; break;
                                    case "CommentText": c.CommentText = val != DBNull.Value ? val.ToString() ?? string.Empty : string.Empty; break;
                                    // A null IsActive becomes false in this list mapping, whereas
                                    // GetCommentByIdAsync maps a null flag to true.
                                    case "IsActive": c.IsActive = val != DBNull.Value && Convert.ToBoolean(val); break;
                                }
                            }
                            // Each row yields one DTO, even when none of its column names matched.
                            comments.Add(c);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetComments: {ex.Message}");
            }
            return comments;
        }

        /// <summary>
        /// Fetches one comment by position, using nine columns in fixed order, and returns null
        /// when no row comes back.
        /// </summary>
        public async Task<AdminCommentDTO?> GetCommentByIdAsync(int commentId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetCommentById";
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@CommentId";
                        param.DbType = DbType.Int32;
                        param.Value = commentId;
                        command.Parameters.Add(param);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                return new AdminCommentDTO
                                {
                                    CommentId = reader.GetInt32(0),
                                    AcademicYear = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Term = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    Class = reader.IsDBNull(3) ? string.Empty : reader.GetString(3),
                                    CommentType = reader.IsDBNull(4) ? string.Empty : reader.GetString(4),
                                    MinMark = reader.IsDBNull(5) ? 0 : reader.GetDecimal(5),
                                    MaxMark = reader.IsDBNull(6) ? 0 : reader.GetDecimal(6),
                                    CommentText = reader.IsDBNull(7) ? string.Empty : reader.GetString(7),
                                    IsActive = reader.IsDBNull(8) ? true : reader.GetBoolean(8)
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetCommentById: {ex.Message}");
            }

            // Reached only when no row came back.
            return null;
        }

        public async Task<int> SaveCommentAsync(AdminCommentDTO comment)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_SaveComment";
                        command.CommandType = CommandType.StoredProcedure;

                        // Output param CommentId
                        var outputParam = command.CreateParameter();
                        outputParam.ParameterName = "@CommentId";
                        outputParam.DbType = DbType.Int32;
                        outputParam.Direction = ParameterDirection.InputOutput;
                        // An id of 0 for a new comment, or the existing id for an update, is sent
                        // in; the procedure may replace it on the way out.
                        outputParam.Value = comment.CommentId;
                        command.Parameters.Add(outputParam);

                        // Empty or whitespace-only text fields are sent as DBNull rather than as
                        // empty strings.
                        var p1 = command.CreateParameter(); p1.ParameterName = "@AcademicYear"; p1.DbType = DbType.String; p1.Size = 20; p1.Value = string.IsNullOrWhiteSpace(comment.AcademicYear) ? (object)DBNull.Value : comment.AcademicYear; command.Parameters.Add(p1);
                        var p2 = command.CreateParameter(); p2.ParameterName = "@Term"; p2.DbType = DbType.String; p2.Size = 50; p2.Value = string.IsNullOrWhiteSpace(comment.Term) ? (object)DBNull.Value : comment.Term; command.Parameters.Add(p2);
                        var p3 = command.CreateParameter(); p3.ParameterName = "@Class"; p3.DbType = DbType.String; p3.Size = 50; p3.Value = string.IsNullOrWhiteSpace(comment.Class) ? (object)DBNull.Value : comment.Class; command.Parameters.Add(p3);
                        var p4 = command.CreateParameter(); p4.ParameterName = "@CommentType"; p4.DbType = DbType.String; p4.Size = 50; p4.Value = string.IsNullOrWhiteSpace(comment.CommentType) ? (object)DBNull.Value : comment.CommentType; command.Parameters.Add(p4);
                        // Marks are declared with precision 5 and scale 2, the same as
                        // AddDecimalParameter.
                        var p5 = command.CreateParameter(); p5.ParameterName = "@MinMark"; p5.DbType = DbType.Decimal; p5.Precision = 5; p5.Scale = 2; p5.Value = comment.MinMark; command.Parameters.Add(p5);
                        var p6 = command.CreateParameter(); p6.ParameterName = "@MaxMark"; p6.DbType = DbType.Decimal; p6.Precision = 5; p6.Scale = 2; p6.Value = comment.MaxMark; command.Parameters.Add(p6);
                        // The comment text is trimmed before sending. Example: "  Good work " is
                        // sent as "Good work", and text made only of spaces becomes DBNull.
                        var p7 = command.CreateParameter(); p7.ParameterName = "@CommentText"; p7.DbType = DbType.String; p7.Size = 500; p7.Value = string.IsNullOrWhiteSpace(comment.CommentText) ? (object)DBNull.Value : comment.CommentText.Trim(); command.Parameters.Add(p7);
                        var p8 = command.CreateParameter(); p8.ParameterName = "@IsActive"; p8.DbType = DbType.Boolean; p8.Value = comment.IsActive; command.Parameters.Add(p8);

                        await command.ExecuteNonQueryAsync();
                        
                        // Get the returned ID
                        int returnedId = 0;
                        // Both DBNull and a null Value are checked before conversion, so neither
                        // can throw here.
                        if (outputParam.Value != DBNull.Value && outputParam.Value != null)
                        {
                            returnedId = Convert.ToInt32(outputParam.Value);
                        }
                        
                        // Example: a new comment with id 0 that the procedure sets to 42 returns
                        // 42. If the output comes back DBNull or 0, the id passed in is returned
                        // instead, such as 7 when updating comment 7.
                        return returnedId > 0 ? returnedId : comment.CommentId;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error saving comment: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes one comment; success is a positive scalar.
        /// </summary>
        public async Task<bool> DeleteCommentAsync(int commentId)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_DeleteComment";
                        command.CommandType = CommandType.StoredProcedure;

                        var param = command.CreateParameter();
                        param.ParameterName = "@CommentId";
                        param.DbType = DbType.Int32;
                        param.Value = commentId;
                        command.Parameters.Add(param);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_DeleteComment: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves a whole list of comments in one procedure call by passing it as a single JSON text
        /// parameter.
        /// </summary>
        public async Task<bool> SaveCommentsRangeAsync(List<AdminCommentDTO> comments)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_SaveCommentsBatch";
                        command.CommandType = CommandType.StoredProcedure;

                        // Serialize range into JSON for the procedure like bulk comments
                        var payload = System.Text.Json.JsonSerializer.Serialize(comments.Select(c => new
                        {
                            CommentId = c.CommentId,
                            AcademicYear = c.AcademicYear,
                            Term = c.Term,
                            Class = c.Class,
                            CommentType = c.CommentType,
                            MinMark = c.MinMark,
                            MaxMark = c.MaxMark,
                            CommentText = c.CommentText,
                            IsActive = c.IsActive
                        }));

                        // System.Text.Json keeps the property names as written in the anonymous
                        // type, so each element looks like
                        // {"CommentId":0,"AcademicYear":...,"IsActive":true}, and an empty list
                        // sends []. A null list makes Select throw, and that error is rewrapped
                        // like any other.
                        var p = command.CreateParameter();
                        p.ParameterName = "@Comments";
                        p.DbType = DbType.String;
                        // Size -1 declares an unbounded string, so a long JSON payload is not cut
                        // to a fixed length.
                        p.Size = -1;
                        p.Value = payload;
                        command.Parameters.Add(p);

                        var result = await command.ExecuteScalarAsync();
                        // Success is a positive scalar from the procedure; null, 0 or a negative
                        // value gives false.
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_SaveCommentsBatch: {ex.Message}");
            }
        }

        // Terms
        public async Task<List<AdminTermSettingsDTO>> GetTermsAsync()
        {
            // Starts empty, so no terms gives an empty list.
            var terms = new List<AdminTermSettingsDTO>();
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetTerms";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            // The schema table lists the result columns in position order, so row
                            // i names column i. The map built from it lets the code below find
                            // columns by name, in any order, and skip columns that are absent.
                            var schemaTable = reader.GetSchemaTable();
                            var columnIndexes = new Dictionary<string, int>();
                            
                            if (schemaTable != null)
                            {
                                for (int i = 0; i < schemaTable.Rows.Count; i++)
                                {
                                    var row = schemaTable.Rows[i];
                                    var columnName = row["ColumnName"].ToString();
                                    if (columnName != null)
                                    {
                                        // If two columns share a name, the later position wins.
                                        // Keys are compared case-sensitively.
                                        columnIndexes[columnName] = i;
                                    }
                                }
                            }

                            // The dates are set once per row, inside this loop.
                            while (await reader.ReadAsync())
                            {
                                // A column that is absent leaves an empty string, or
                                // DateTime.MinValue for the dates.
                                string academicYear = string.Empty;
                                string term = string.Empty;
                                DateTime termBegin = DateTime.MinValue;
                                DateTime termEnd = DateTime.MinValue;
                                DateTime nextTermBegin = DateTime.MinValue;

                                if (columnIndexes.ContainsKey("AcademicYear"))
                                {
                                    academicYear = reader.IsDBNull(columnIndexes["AcademicYear"]) ? string.Empty : reader.GetString(columnIndexes["AcademicYear"]);
                                }

                                if (columnIndexes.ContainsKey("Term"))
                                {
                                    term = reader.IsDBNull(columnIndexes["Term"]) ? string.Empty : reader.GetString(columnIndexes["Term"]);
                                }

                                if (columnIndexes.ContainsKey("TermBegin"))
                                {
                                    // Date columns that are present are read without null checks,
                                    // so they must hold values in every row.
                                    termBegin = reader.GetDateTime(columnIndexes["TermBegin"]);
                                }

                                if (columnIndexes.ContainsKey("TermEnd"))
                                {
                                    termEnd = reader.GetDateTime(columnIndexes["TermEnd"]);
                                }

                                if (columnIndexes.ContainsKey("NextTermBegin"))
                                {
                                    nextTermBegin = reader.GetDateTime(columnIndexes["NextTermBegin"]);
                                }
                                
                                // The active flag compares the server's local date with the term's
                                // dates and includes both ends, so the whole last day is active.
                                var now = DateTime.Today;

                                // Both term dates are cut to their day before comparing, so a term
                                // that starts at 09:00 counts as active from midnight of that day.
                                terms.Add(new AdminTermSettingsDTO
                                {
                                    AcademicYear = academicYear,
                                    Term = term,
                                    StartDate = termBegin,
                                    EndDate = termEnd,
                                    NextTermBegin = nextTermBegin,
                                    IsActive = now >= termBegin.Date && now <= termEnd.Date
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetTerms: {ex.Message}");
            }
            // Terms keep the procedure's row order, which GetActiveTermAsync depends on.
            return terms;
        }

        /// <summary>
        /// Fetches one term by academic year and term name. It reads fixed positions 1 to 5 and
        /// skips column 0, unlike GetTermsAsync, which maps by name.
        /// </summary>
        public async Task<AdminTermSettingsDTO?> GetTermByIdAsync(string academicYear, string term)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_GetTermById";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        var p1 = command.CreateParameter();
                        p1.ParameterName = "@AcademicYear";
                        p1.DbType = DbType.String;
                        p1.Size = 20;
                        p1.Value = academicYear;
                        command.Parameters.Add(p1);

                        var p2 = command.CreateParameter();
                        p2.ParameterName = "@Term";
                        p2.DbType = DbType.String;
                        p2.Size = 50;
                        p2.Value = term;
                        command.Parameters.Add(p2);

                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            if (await reader.ReadAsync())
                            {
                                // All three dates are read without null checks, so they must hold
                                // values.
                                var termBegin = reader.GetDateTime(3);
                                var termEnd = reader.GetDateTime(4);
                                var now = DateTime.Today;

                                return new AdminTermSettingsDTO
                                {
                                    AcademicYear = reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                                    Term = reader.IsDBNull(2) ? string.Empty : reader.GetString(2),
                                    StartDate = termBegin,
                                    EndDate = termEnd,
                                    NextTermBegin = reader.GetDateTime(5),
                                    IsActive = now >= termBegin.Date && now <= termEnd.Date
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_GetTermById: {ex.Message}");
            }
            // Reached only when no row came back.
            return null;
        }

        /// <summary>
        /// Loads every term and returns the first one flagged active, in the order the procedure
        /// returns them. With no active term it returns null; with overlapping terms only the first
        /// is returned.
        /// </summary>
        public async Task<AdminTermSettingsDTO?> GetActiveTermAsync()
        {
            try
            {
                var terms = await GetTermsAsync();
                return terms.FirstOrDefault(t => t.IsActive);
            }
            catch (Exception ex)
            {
                // A failure inside GetTermsAsync is wrapped twice, giving a message such as "Error
                // getting active term: Error executing asstsp_GetTerms: " followed by the original
                // text.
                throw new Exception($"Error getting active term: {ex.Message}");
            }
        }

        /// <summary>
        /// Saves a term keyed by academic year and term name rather than a numeric id. Success is a
        /// positive scalar from the procedure.
        /// </summary>
        public async Task<bool> SaveTermAsync(AdminTermSettingsDTO dto)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_SaveTerm";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        var p1 = command.CreateParameter();
                        p1.ParameterName = "@AcademicYear";
                        p1.DbType = DbType.String;
                        p1.Size = 20;
                        p1.Value = dto.AcademicYear;
                        command.Parameters.Add(p1);

                        var p2 = command.CreateParameter();
                        p2.ParameterName = "@Term";
                        p2.DbType = DbType.String;
                        p2.Size = 50;
                        p2.Value = dto.Term;
                        command.Parameters.Add(p2);

                        var p3 = command.CreateParameter();
                        p3.ParameterName = "@TermBegin";
                        p3.DbType = DbType.DateTime;
                        // The three dates are sent with their time parts, unlike the day-only
                        // comparison used when reading terms.
                        p3.Value = dto.StartDate;
                        command.Parameters.Add(p3);

                        var p4 = command.CreateParameter();
                        p4.ParameterName = "@TermEnd";
                        p4.DbType = DbType.DateTime;
                        p4.Value = dto.EndDate;
                        command.Parameters.Add(p4);

                        var p5 = command.CreateParameter();
                        p5.ParameterName = "@NextTermBegin";
                        p5.DbType = DbType.DateTime;
                        p5.Value = dto.NextTermBegin;
                        command.Parameters.Add(p5);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_SaveTerm: {ex.Message}");
            }
        }

        /// <summary>
        /// Deletes the term identified by academic year and term name; success is a positive
        /// scalar.
        /// </summary>
        public async Task<bool> DeleteTermAsync(string academicYear, string term)
        {
            try
            {
                var connection = _context.Database.GetDbConnection();
                {
                    await _context.Database.OpenConnectionAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "asstsp_DeleteTerm";
                        command.CommandType = CommandType.StoredProcedure;
                        
                        var p1 = command.CreateParameter();
                        p1.ParameterName = "@AcademicYear";
                        p1.DbType = DbType.String;
                        p1.Size = 20;
                        p1.Value = academicYear;
                        command.Parameters.Add(p1);

                        var p2 = command.CreateParameter();
                        p2.ParameterName = "@Term";
                        p2.DbType = DbType.String;
                        p2.Size = 50;
                        p2.Value = term;
                        command.Parameters.Add(p2);

                        var result = await command.ExecuteScalarAsync();
                        return result != null && Convert.ToInt32(result) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error executing asstsp_DeleteTerm: {ex.Message}");
            }
        }

        // Statistics operations
        public async Task<DashboardStatisticsDTO> GetDashboardStatisticsAsync()
        {
            // Uses entity queries instead of stored procedures and has no try block, so any error
            // reaches the caller unwrapped.
            var stats = new DashboardStatisticsDTO();
            // Counts only paper components whose IsActive is true.
            stats.TotalPapers = await _context.AsstPaperComponents.CountAsync(p => p.IsActive);
            // Counts every invoice row, with no filter. This second query runs only after the
            // first one has finished.
            stats.TotalTransactions = await _context.FinInvoices.CountAsync();
            return stats;
        }
    }
}
