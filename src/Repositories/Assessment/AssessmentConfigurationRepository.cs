/*
 * Reads and writes assessment configurations, their papers and their components by running stored
 * procedures on the EF Core context's own database connection. Each public method builds a command
 * on that connection and binds parameters through the Add helpers. It then opens the connection,
 * reads the returned rows into DTOs through the Map helpers, and closes the connection in a
 * finally block. The Map helpers rely on typed Get helpers: the plain ones need the column to be
 * present, while the ...Safe ones go through GetOrdinalSafe and fall back to a default when a
 * column is absent. GetStructureAsync expects three result sets in a fixed order: configuration,
 * then papers, then components.
 */
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Repositories.Assessment;

public class AssessmentConfigurationRepository : IAssessmentConfigurationRepository
{
    /// <summary>
    /// Shared by every method; the connection it exposes is owned by the context, so methods open
    /// and close it but never dispose it.
    /// </summary>
    private readonly SchoolDbContext _context;

    public AssessmentConfigurationRepository(SchoolDbContext context)
    {
        _context = context;
    }

    public async Task<AssessmentStructureDTO> GetStructureAsync(
        string academicYear,
        string term,
        string className,
        string subjectCode)
    {
        var result = new AssessmentStructureDTO();

        // The command is created before the connection is opened; the using declaration disposes
        // the command, not the connection.
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_GetAssessmentStructure";
        command.CommandType = CommandType.StoredProcedure;

        AddParameter(command, "@AcademicYear", DbType.String, academicYear);
        AddParameter(command, "@Term", DbType.String, term);
        AddParameter(command, "@ClassName", DbType.String, className);
        AddParameter(command, "@SubjectCode", DbType.String, subjectCode);

        try
        {
            // Opening inside the try means the finally still calls CloseConnectionAsync if opening
            // or reading throws.
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // The first result set carries at most one configuration row; if it is empty,
            // Configuration keeps the DTO's initial value, and papers and components are still
            // read.
            if (await reader.ReadAsync())
            {
                result.Configuration = MapConfiguration(reader);
            }

            // NextResultAsync advances to the papers set. If the procedure returns fewer sets, the
            // later lists are simply left as the DTO created them.
            if (await reader.NextResultAsync())
            {
                while (await reader.ReadAsync())
                {
                    result.Papers.Add(MapPaper(reader));
                }
            }

            // The third set holds the components of all papers together; each row carries its
            // ConfigurationPaperId, which links it to a paper.
            if (await reader.NextResultAsync())
            {
                while (await reader.ReadAsync())
                {
                    result.Components.Add(MapComponent(reader));
                }
            }
        }
        finally
        {
            // The reader was declared inside the try block, so it is disposed before this close
            // runs.
            await _context.Database.CloseConnectionAsync();
        }

        return result;
    }

    public async Task<AssessmentConfigurationDTO> UpsertConfigurationAsync(
        AssessmentConfigurationSaveDTO dto,
        string username)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_UpsertAssessmentConfiguration";
        command.CommandType = CommandType.StoredProcedure;

        // A null id is sent as DBNull rather than omitted, so the procedure always receives the
        // parameter.
        AddNullableInt(command, "@AssessmentConfigurationId", dto.AssessmentConfigurationId);
        AddParameter(command, "@AcademicYear", DbType.String, dto.AcademicYear);
        AddParameter(command, "@Term", DbType.String, dto.Term);
        AddParameter(command, "@ClassName", DbType.String, dto.ClassName);
        AddParameter(command, "@SubjectCode", DbType.String, dto.SubjectCode);
        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);
        // An empty or whitespace username becomes DBNull as well.
        AddNullableString(command, "@Username", username);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // The procedure must return the saved row. A missing row raises an exception, and the
            // finally block still closes the connection.
            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Assessment configuration was not returned.");
            }

            return MapConfiguration(reader);
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationPaperDTO> UpsertPaperAsync(
        AssessmentConfigurationPaperSaveDTO dto,
        string username)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_UpsertAssessmentConfigurationPaper";
        command.CommandType = CommandType.StoredProcedure;

        // ConfigurationPaperId may be null, but the parent configuration id, paper id and display
        // order are always sent as plain integers.
        AddNullableInt(command, "@ConfigurationPaperId", dto.ConfigurationPaperId);
        AddParameter(command, "@AssessmentConfigurationId", DbType.Int32, dto.AssessmentConfigurationId);
        AddParameter(command, "@PaperId", DbType.Int32, dto.PaperId);
        AddParameter(command, "@DisplayOrder", DbType.Int32, dto.DisplayOrder);
        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);
        AddNullableString(command, "@Username", username);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Assessment configuration paper was not returned.");
            }

            return MapPaper(reader);
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationComponentDTO> UpsertComponentAsync(
        AssessmentConfigurationComponentSaveDTO dto,
        string username)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_UpsertAssessmentConfigurationComponent";
        command.CommandType = CommandType.StoredProcedure;

        AddNullableInt(command, "@ConfigurationComponentId", dto.ConfigurationComponentId);
        AddParameter(command, "@ConfigurationPaperId", DbType.Int32, dto.ConfigurationPaperId);
        // ComponentId is nullable, unlike ConfigurationPaperId. Code, name and type go through
        // AddParameter, so a null string there also becomes DBNull.
        AddNullableInt(command, "@ComponentId", dto.ComponentId);
        AddParameter(command, "@ComponentCode", DbType.String, dto.ComponentCode);
        AddParameter(command, "@ComponentName", DbType.String, dto.ComponentName);
        AddParameter(command, "@ComponentType", DbType.String, dto.ComponentType);
        // MaxScore and WeightPercentage are bound as decimal(8,2); see AddNullableDecimal.
        AddNullableDecimal(command, "@MaxScore", dto.MaxScore);
        AddNullableDecimal(command, "@WeightPercentage", dto.WeightPercentage);
        AddParameter(command, "@ComponentOrder", DbType.Int32, dto.ComponentOrder);
        AddParameter(command, "@AllowMarkEntry", DbType.Boolean, dto.AllowMarkEntry);
        AddParameter(command, "@IsCalculated", DbType.Boolean, dto.IsCalculated);
        AddParameter(command, "@IsActive", DbType.Boolean, dto.IsActive);
        AddNullableString(command, "@Username", username);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Assessment configuration component was not returned.");
            }

            return MapComponent(reader);
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationDeleteResultDTO> DeleteComponentAsync(
        int configurationComponentId)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_DeleteAssessmentConfigurationComponent";
        command.CommandType = CommandType.StoredProcedure;

        AddParameter(command, "@ConfigurationComponentId", DbType.Int32, configurationComponentId);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // An empty result counts as success with a fixed message. When the procedure does
            // return a row, its Success and Message columns decide the outcome, which lets it
            // refuse a delete.
            if (!await reader.ReadAsync())
            {
                return new AssessmentConfigurationDeleteResultDTO
                {
                    Success = true,
                    Message = "Component removed successfully."
                };
            }

            // A NULL Success column reads as false through GetBoolean, and a NULL Message reads as
            // an empty string.
            return new AssessmentConfigurationDeleteResultDTO
            {
                Success = GetBoolean(reader, "Success"),
                Message = GetString(reader, "Message")
            };
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationDeleteResultDTO> DeletePaperAsync(
        int configurationPaperId)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_DeleteAssessmentConfigurationPaper";
        command.CommandType = CommandType.StoredProcedure;

        AddParameter(command, "@ConfigurationPaperId", DbType.Int32, configurationPaperId);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // The same rule applies as for components: no row means success, and a row carries the
            // procedure's own verdict.
            if (!await reader.ReadAsync())
            {
                return new AssessmentConfigurationDeleteResultDTO
                {
                    Success = true,
                    Message = "Paper removed successfully."
                };
            }

            return new AssessmentConfigurationDeleteResultDTO
            {
                Success = GetBoolean(reader, "Success"),
                Message = GetString(reader, "Message")
            };
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationDTO> SetStatusAsync(
        int assessmentConfigurationId,
        bool isActive,
        string username)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_SetAssessmentConfigurationStatus";
        command.CommandType = CommandType.StoredProcedure;

        AddParameter(command, "@AssessmentConfigurationId", DbType.Int32, assessmentConfigurationId);
        AddParameter(command, "@IsActive", DbType.Boolean, isActive);
        AddNullableString(command, "@Username", username);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // The procedure must return the configuration row after the status change; that row is
            // mapped just like a saved one.
            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Assessment configuration status was not returned.");
            }

            return MapConfiguration(reader);
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    public async Task<AssessmentConfigurationDTO> CopyAsync(
        AssessmentConfigurationCopyDTO dto,
        string username)
    {
        using var command = _context.Database.GetDbConnection().CreateCommand();

        command.CommandText = "dbo.asst_CopyAssessmentConfiguration";
        command.CommandType = CommandType.StoredProcedure;

        // Only the source id and the target year, term and class name are passed; no subject code
        // parameter is sent.
        AddParameter(command, "@SourceAssessmentConfigurationId", DbType.Int32, dto.SourceAssessmentConfigurationId);
        AddParameter(command, "@TargetAcademicYear", DbType.String, dto.TargetAcademicYear);
        AddParameter(command, "@TargetTerm", DbType.String, dto.TargetTerm);
        AddParameter(command, "@TargetClassName", DbType.String, dto.TargetClassName);
        AddNullableString(command, "@Username", username);

        try
        {
            await _context.Database.OpenConnectionAsync();

            using var reader = await command.ExecuteReaderAsync();

            // The row returned is the new configuration created by the copy, not the source.
            if (!await reader.ReadAsync())
            {
                throw new InvalidOperationException("Copied assessment configuration was not returned.");
            }

            return MapConfiguration(reader);
        }
        finally
        {
            await _context.Database.CloseConnectionAsync();
        }
    }

    /// <summary>
    /// The id, year, term, class, subject and IsActive columns must exist or GetOrdinal throws.
    /// Username and both dates may be missing; for example, a row without ModifiedDate yields
    /// DateTime.MinValue.
    /// </summary>
    private static AssessmentConfigurationDTO MapConfiguration(DbDataReader reader)
    {
        return new AssessmentConfigurationDTO
        {
            AssessmentConfigurationId = GetInt32(reader, "AssessmentConfigurationId"),
            AcademicYear = GetString(reader, "AcademicYear"),
            Term = GetString(reader, "Term"),
            ClassName = GetString(reader, "ClassName"),
            SubjectCode = GetString(reader, "SubjectCode"),
            IsActive = GetBoolean(reader, "IsActive"),
            Username = GetNullableStringSafe(reader, "Username"),
            CreatedDate = GetDateTimeSafe(reader, "CreatedDate"),
            ModifiedDate = GetDateTimeSafe(reader, "ModifiedDate")
        };
    }

    /// <summary>
    /// Used both for the second set in GetStructureAsync and for the single row returned by
    /// UpsertPaperAsync. PaperName and PaperOrder must be present in both results, and no
    /// CreatedDate is mapped.
    /// </summary>
    private static AssessmentConfigurationPaperDTO MapPaper(DbDataReader reader)
    {
        return new AssessmentConfigurationPaperDTO
        {
            ConfigurationPaperId = GetInt32(reader, "ConfigurationPaperId"),
            AssessmentConfigurationId = GetInt32(reader, "AssessmentConfigurationId"),
            PaperId = GetInt32(reader, "PaperId"),
            SubjectCode = GetString(reader, "SubjectCode"),
            PaperName = GetString(reader, "PaperName"),
            PaperOrder = GetInt32(reader, "PaperOrder"),
            DisplayOrder = GetInt32(reader, "DisplayOrder"),
            IsActive = GetBoolean(reader, "IsActive"),
            Username = GetNullableStringSafe(reader, "Username"),
            ModifiedDate = GetDateTimeSafe(reader, "ModifiedDate")
        };
    }

    /// <summary>
    /// ComponentId, MaxScore and WeightPercentage map to nulls when absent or NULL, which keeps
    /// unset scores distinct from zero.
    /// </summary>
    private static AssessmentConfigurationComponentDTO MapComponent(DbDataReader reader)
    {
        return new AssessmentConfigurationComponentDTO
        {
            ConfigurationComponentId = GetInt32(reader, "ConfigurationComponentId"),
            ConfigurationPaperId = GetInt32(reader, "ConfigurationPaperId"),
            ComponentId = GetNullableInt32Safe(reader, "ComponentId"),
            ComponentCode = GetString(reader, "ComponentCode"),
            ComponentName = GetString(reader, "ComponentName"),
            ComponentType = GetString(reader, "ComponentType"),
            MaxScore = GetNullableDecimalSafe(reader, "MaxScore"),
            WeightPercentage = GetNullableDecimalSafe(reader, "WeightPercentage"),
            ComponentOrder = GetInt32(reader, "ComponentOrder"),
            AllowMarkEntry = GetBoolean(reader, "AllowMarkEntry"),
            IsCalculated = GetBoolean(reader, "IsCalculated"),
            IsActive = GetBoolean(reader, "IsActive"),
            Username = GetNullableStringSafe(reader, "Username"),
            CreatedDate = GetDateTimeSafe(reader, "CreatedDate"),
            ModifiedDate = GetDateTimeSafe(reader, "ModifiedDate")
        };
    }

    /// <summary>
    /// Any null value, including a null string or boxed nullable, becomes DBNull.Value. No Size,
    /// Precision or Scale is set here, so those are left to the provider.
    /// </summary>
    private static void AddParameter(
        DbCommand command,
        string name,
        DbType type,
        object? value)
    {
        var parameter = command.CreateParameter();

        parameter.ParameterName = name;
        parameter.DbType = type;
        parameter.Value = value ?? DBNull.Value;

        command.Parameters.Add(parameter);
    }

    private static void AddNullableInt(
        DbCommand command,
        string name,
        int? value)
    {
        // The conditional is target-typed to AddParameter's object parameter, so an int and
        // DBNull.Value can share one expression.
        AddParameter(
            command,
            name,
            DbType.Int32,
            value.HasValue ? value.Value : DBNull.Value);
    }

    private static void AddNullableDecimal(
        DbCommand command,
        string name,
        decimal? value)
    {
        var parameter = command.CreateParameter();

        parameter.ParameterName = name;
        parameter.DbType = DbType.Decimal;
        // Precision 8 with scale 2 allows values up to 999999.99: six digits before the point and
        // two after.
        parameter.Precision = 8;
        parameter.Scale = 2;
        parameter.Value = value.HasValue ? value.Value : DBNull.Value;

        command.Parameters.Add(parameter);
    }

    private static void AddNullableString(
        DbCommand command,
        string name,
        string? value)
    {
        var parameter = command.CreateParameter();

        parameter.ParameterName = name;
        parameter.DbType = DbType.String;
        // Size is fixed at 100 characters for every parameter bound through this helper.
        parameter.Size = 100;
        // Whitespace-only input such as "  " is treated like null and sent as DBNull.
        parameter.Value = string.IsNullOrWhiteSpace(value) ? DBNull.Value : value;

        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// GetOrdinal throws when the column is missing, so this suits required columns only. A NULL
    /// value maps to 0.
    /// </summary>
    private static int GetInt32(DbDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        // Convert.ToInt32 lets the column be any numeric type that fits, such as a smallint or
        // bigint.
        return reader.IsDBNull(ordinal) ? 0 : Convert.ToInt32(reader.GetValue(ordinal));
    }

    private static string GetString(DbDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        // NULL maps to string.Empty, so callers never receive null from this helper.
        return reader.IsDBNull(ordinal) ? string.Empty : Convert.ToString(reader.GetValue(ordinal)) ?? string.Empty;
    }

    private static bool GetBoolean(DbDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        // The short-circuit returns false for NULL without converting; a bit column of 1 converts
        // to true.
        return !reader.IsDBNull(ordinal) && Convert.ToBoolean(reader.GetValue(ordinal));
    }

    /// <summary>
    /// A missing column and a NULL value both give null, so callers cannot tell the two cases
    /// apart.
    /// </summary>
    private static int? GetNullableInt32Safe(DbDataReader reader, string columnName)
    {
        var ordinal = GetOrdinalSafe(reader, columnName);

        if (ordinal < 0 || reader.IsDBNull(ordinal))
        {
            return null;
        }

        return Convert.ToInt32(reader.GetValue(ordinal));
    }

    private static decimal? GetNullableDecimalSafe(DbDataReader reader, string columnName)
    {
        var ordinal = GetOrdinalSafe(reader, columnName);

        if (ordinal < 0 || reader.IsDBNull(ordinal))
        {
            return null;
        }

        // The conversion keeps whatever scale the database returns; rounding to two places happens
        // only when binding parameters.
        return Convert.ToDecimal(reader.GetValue(ordinal));
    }

    private static string? GetNullableStringSafe(DbDataReader reader, string columnName)
    {
        var ordinal = GetOrdinalSafe(reader, columnName);

        if (ordinal < 0 || reader.IsDBNull(ordinal))
        {
            return null;
        }

        // Unlike GetString, this keeps null, so an unset username stays null in the DTO.
        return Convert.ToString(reader.GetValue(ordinal));
    }

    private static DateTime GetDateTimeSafe(DbDataReader reader, string columnName)
    {
        var ordinal = GetOrdinalSafe(reader, columnName);

        if (ordinal < 0 || reader.IsDBNull(ordinal))
        {
            // DateTime.MinValue marks both a missing column and a NULL date, so callers can test
            // for that value.
            return DateTime.MinValue;
        }

        return Convert.ToDateTime(reader.GetValue(ordinal));
    }

    /// <summary>
    /// Scans the columns in order and returns the first case-insensitive match, or -1 if none
    /// matches. For example, "modifieddate" finds a column named ModifiedDate, whereas
    /// reader.GetOrdinal would throw for a column that is absent.
    /// </summary>
    private static int GetOrdinalSafe(DbDataReader reader, string columnName)
    {
        for (var i = 0; i < reader.FieldCount; i++)
        {
            if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }
}
