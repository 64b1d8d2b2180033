/*
 * Reads and writes optional-subject setup and student enrollment by calling SQL Server stored
 * procedures directly. Each public method opens its own SqlConnection from the connection string
 * taken once from the EF context. It then runs one procedure and either executes it or reads the
 * result rows. Read methods turn each row into a DTO through MapReaderTo, which matches column
 * names to property names. Write methods report success by returning normally; database errors
 * propagate to the caller as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace LanvoVik.Repositories.Assessment;

public class OptionalSubjectsRepositorySP : IOptionalSubjectsRepository
{
  private readonly SchoolDbContext _context;
  /// <summary>
  /// Read once in the constructor; every call builds a fresh connection from it, so calls never
  /// share a connection or transaction.
  /// </summary>
  private readonly string _connectionString;
  private readonly ILogger<OptionalSubjectsRepositorySP> _logger;

  public OptionalSubjectsRepositorySP(SchoolDbContext context, ILogger<OptionalSubjectsRepositorySP> logger)
  {
    _context = context;
    _logger = logger;
    // Fails at construction when the context has no connection string, instead of on the first
    // database call.
    _connectionString = context.Database.GetConnectionString() ?? throw new InvalidOperationException("Database connection string is not configured.");
  }

  public async Task<bool> ConfigureClassSubjectsAsync(ClassSubjectConfigDTO config)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_ConfigureClassSubjects", conn) { CommandType = CommandType.StoredProcedure };

    // Table-valued parameters bind columns by position, so this column order must match the order
    // in dbo.ClassSubjectConfigTVP.
    var dt = new System.Data.DataTable();
    dt.Columns.Add("AcademicYear", typeof(string));
    dt.Columns.Add("Term", typeof(string));
    dt.Columns.Add("Class", typeof(string));
    dt.Columns.Add("SubjectCode", typeof(string));
    dt.Columns.Add("IsCompulsory", typeof(bool));
    dt.Columns.Add("MaxStudents", typeof(int));

    foreach (var s in config.Subjects)
    {
      // Year, term and class repeat on every row, and null strings become "". A null MaxStudents
      // is sent as DBNull. An empty Subjects list sends a table with no rows.
      dt.Rows.Add(config.AcademicYear ?? "", config.Term ?? "", config.Class ?? "", s.SubjectCode ?? "", s.IsCompulsory, s.MaxStudents.HasValue ? (object)s.MaxStudents.Value : DBNull.Value);
    }

    var p = cmd.Parameters.AddWithValue("@Subjects", dt);
    // Structured type plus TypeName is what makes the DataTable travel as a table-valued parameter
    // rather than a scalar.
    p.SqlDbType = SqlDbType.Structured;
    p.TypeName = "dbo.ClassSubjectConfigTVP";

    await conn.OpenAsync();
    await cmd.ExecuteNonQueryAsync();
    // True is returned whenever the procedure does not throw; the affected row count is ignored.
    return true;
  }

  public async Task<bool> ManageStudentEnrollmentAsync(EnrollmentRequestDTO request)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_ManageStudentOptionalSubjects", conn) { CommandType = CommandType.StoredProcedure };

    // For example, student numbers [101, 102] become "101,102". A null or empty list sends DBNull
    // instead of an empty string.
    var studentNumbers = request.StudentNumbers != null && request.StudentNumbers.Any() 
      ? string.Join(",", request.StudentNumbers) 
      : null;

    cmd.Parameters.AddWithValue("@AcademicYear", request.AcademicYear);
    cmd.Parameters.AddWithValue("@Term", request.Term);
    cmd.Parameters.AddWithValue("@Class", request.Class);
    cmd.Parameters.AddWithValue("@SubjectCode", request.SubjectCode);
    cmd.Parameters.AddWithValue("@Action", request.Action);
    cmd.Parameters.AddWithValue("@StudentNumbers", studentNumbers ?? (object)DBNull.Value);

    await conn.OpenAsync();
    var rows = await cmd.ExecuteNonQueryAsync();
    // ExecuteNonQueryAsync returns -1 when the procedure reports no row counts, for example under
    // SET NOCOUNT ON, and this method then returns false. Any count of zero or more returns true.
    return rows >= 0;
  }

  public async Task<bool> SaveStudentOptionalSubjectsAsync(int studentTermId, List<string> subjectCodes)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_SaveStudentOptionalSubjects", conn) { CommandType = CommandType.StoredProcedure };
    cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);
    // Codes are sent as one comma-separated string, so ["MATH","BIO"] becomes "MATH,BIO". An empty
    // list sends "", and a null list makes string.Join throw.
    cmd.Parameters.AddWithValue("@SubjectCodes", string.Join(",", subjectCodes));

    await conn.OpenAsync();
    await cmd.ExecuteNonQueryAsync();
    return true;
  }

  public async Task<List<ClassSubjectDTO>> GetClassSubjectsAsync(string academicYear, string term, string @class)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_GetClassSubjects", conn) { CommandType = CommandType.StoredProcedure };
    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
    cmd.Parameters.AddWithValue("@Term", term);
    cmd.Parameters.AddWithValue("@Class", @class);

    await conn.OpenAsync();
    var list = new List<ClassSubjectDTO>();
    // The reader is disposed before the command and connection, because using declarations dispose
    // in reverse order at method exit.
    using var reader = await cmd.ExecuteReaderAsync();
    while (await reader.ReadAsync())
    {
        list.Add(MapReaderTo<ClassSubjectDTO>(reader));
    }
    return list;
  }

  public async Task<List<StudentEnrollmentDTO>> LoadOptionalSubjectsEntryAsync(string academicYear, string term, string @class, string? stream, string? category)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_LoadOptionalSubjectsEntry", conn) { CommandType = CommandType.StoredProcedure };
    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
    cmd.Parameters.AddWithValue("@Term", term);
    cmd.Parameters.AddWithValue("@Class", @class);
    // Null, empty or whitespace-only stream and category values are sent as DBNull rather than as
    // text.
    cmd.Parameters.AddWithValue("@Stream", string.IsNullOrWhiteSpace(stream) ? (object)DBNull.Value : stream);
    cmd.Parameters.AddWithValue("@Category", string.IsNullOrWhiteSpace(category) ? (object)DBNull.Value : category);

    await conn.OpenAsync();
    var list = new List<StudentEnrollmentDTO>();
    using var reader = await cmd.ExecuteReaderAsync();
    while (await reader.ReadAsync())
    {
        list.Add(MapReaderTo<StudentEnrollmentDTO>(reader));
    }
    return list;
  }

  public async Task<List<AvailableOptionalSubjectDTO>> GetAvailableOptionalSubjectsAsync(int studentTermId, string @class)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_GetAvailableOptionalSubjects", conn) { CommandType = CommandType.StoredProcedure };
    cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);
    cmd.Parameters.AddWithValue("@Class", @class);

    await conn.OpenAsync();
    var list = new List<AvailableOptionalSubjectDTO>();
    using var reader = await cmd.ExecuteReaderAsync();
    while (await reader.ReadAsync())
    {
        list.Add(MapReaderTo<AvailableOptionalSubjectDTO>(reader));
    }
    return list;
  }

  /// <summary>
  /// Builds T with its parameterless constructor and fills each public property from the column of
  /// the same name. Any failure for a property is swallowed and leaves its default value: a missing
  /// column, a conversion error or a read-only property. DBNull columns are also left at the
  /// default.
  /// </summary>
  private static T MapReaderTo<T>(SqlDataReader reader)
  {
    var obj = Activator.CreateInstance<T>();
    var properties = typeof(T).GetProperties();

    foreach (var prop in properties)
    {
      try
      {
        var ordinal = reader.GetOrdinal(prop.Name);
        if (!reader.IsDBNull(ordinal))
        {
          var value = reader.GetValue(ordinal);
          // Convert.ChangeType cannot target Nullable<T>, so an int? property converts to int
          // first. For example, a smallint value 5 becomes int 5 before assignment.
          var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
          prop.SetValue(obj, Convert.ChangeType(value, targetType));
        }
      }
      catch { /* Column not found or other mapping issue */ }
    }
    return obj;
  }

  /// <summary>
  /// Compares a source term with a target term in the same academic year, passing both to the
  /// procedure, which returns the optional subjects it reports as missing.
  /// </summary>
  public async Task<List<MissingOptionalSubjectDto>> GetMissingOptionalSubjectsAsync(string academicYear, string sourceTerm, string targetTerm, string className, string? stream, string? category)
  {
    using var conn = new SqlConnection(_connectionString);
    using var cmd = new SqlCommand("asst_GetMissingOptionalSubjectsFromPreviousTerm", conn) { CommandType = CommandType.StoredProcedure };
    cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
    cmd.Parameters.AddWithValue("@SourceTerm", sourceTerm);
    cmd.Parameters.AddWithValue("@TargetTerm", targetTerm);
    cmd.Parameters.AddWithValue("@ClassName", className);
    cmd.Parameters.AddWithValue("@Stream", string.IsNullOrWhiteSpace(stream) ? (object)DBNull.Value : stream);
    cmd.Parameters.AddWithValue("@Category", string.IsNullOrWhiteSpace(category) ? (object)DBNull.Value : category);

    await conn.OpenAsync();
    var list = new List<MissingOptionalSubjectDto>();
    using var reader = await cmd.ExecuteReaderAsync();
    while (await reader.ReadAsync())
    {
        list.Add(MapReaderTo<MissingOptionalSubjectDto>(reader));
    }
    return list;
  }
}
