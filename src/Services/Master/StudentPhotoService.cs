/*
 * Reads student rows for a photo grid from three stored procedures over the DbContext's own
 * connection, and works out for each student the folder and the upper-case file name for a photo.
 * Folder settings come from the PhotoSettings configuration section, read once in the constructor
 * with built-in fallbacks. Both listing methods turn each row into the same grid item through
 * ComputePhotoFileName and ComputePhotoDirectory. The grouped method then buckets the items by
 * year, term, class, stream and category. Each query method opens the shared connection only if it
 * is closed and closes only what it opened, so a connection the caller already opened stays open.
 */
using System.Data;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Master;

namespace LanvoVik.Services.Master
{
    public class StudentPhotoService : IStudentPhotoService
    {
        private readonly SchoolDbContext _context;
        private readonly IConfiguration _configuration;
        private readonly ILogger<StudentPhotoService> _logger;
        private readonly string _photoBasePath;
        private readonly string _classFolder;
        private readonly string _streamFolder;
        private readonly string _defaultImage;
        private readonly string[] _supportedExtensions;

        public StudentPhotoService(
            SchoolDbContext context,
            IConfiguration configuration,
            ILogger<StudentPhotoService> logger)
        {
            _context = context;
            _configuration = configuration;
            _logger = logger;

            var photoSettings = _configuration.GetSection("PhotoSettings");
            // Each fallback applies only when the key is absent, because ?? replaces null alone.
            // An empty configured value stays empty.
            _photoBasePath = photoSettings["BasePath"] ?? @"D:\SCHOOLEASY_PHOTOS";
            _classFolder = photoSettings["ClassFolder"] ?? "CLASS";
            _streamFolder = photoSettings["StreamFolder"] ?? "STREAM";
            _defaultImage = photoSettings["DefaultImage"] ?? "default.png";
            // ".jpg,,.png" gives two entries because empty pieces are dropped, but spaces are not
            // trimmed, so ".jpg, .png" keeps " .png". A value of only commas yields an empty array
            // rather than the fallback, because Split never returns null.
            var extensions = photoSettings["SupportedExtensions"]?.Split(',', StringSplitOptions.RemoveEmptyEntries);
            _supportedExtensions = extensions ?? new[] { ".jpg", ".jpeg", ".png" };
        }

        public async Task<IEnumerable<StudentPhotoGridItemDTO>> GetStudentsWithPhotoInfoAsync(
            int? lastStudentId = null,
            int pageSize = 50,
            string? search = null,
            string? status = null,
            string? academicYear = null,
            string? term = null,
            string? className = null,
            string? stream = null,
            string? category = null)
        {
            // The connection belongs to the DbContext and is not disposed here. It is opened only
            // when closed, and closed again in the finally block only when it was opened here.
            var connection = _context.Database.GetDbConnection();
            var openedHere = connection.State != ConnectionState.Open;
            if (openedHere)
                await connection.OpenAsync();

            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = "asst_LoadStudentMasterFast";
                command.CommandType = CommandType.StoredProcedure;

                // AddParameter would also map null to DBNull.Value, so these explicit conversions
                // and the plain nulls passed for the filters below end up the same.
                AddParameter(command, "@LastStudentId", lastStudentId.HasValue ? lastStudentId.Value : DBNull.Value);
                AddParameter(command, "@PageSize", pageSize);
                AddParameter(command, "@Search", search ?? (object)DBNull.Value);
                AddParameter(command, "@Status", status ?? (object)DBNull.Value);
                AddParameter(command, "@AcademicYear", academicYear);
                AddParameter(command, "@Term", term);
                AddParameter(command, "@Class", className);
                AddParameter(command, "@Stream", stream);
                AddParameter(command, "@Category", category);

                var students = new List<StudentPhotoGridItemDTO>();

                // The command and the reader are using declarations inside the try block, so both
                // are disposed at the end of the block, before finally closes the connection.
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // A database NULL comes back as DBNull.Value, whose ToString() is "", so the
                    // ?? fallback matters only for a null reference. A NULL OtherName (singular in
                    // this procedure) therefore becomes "", which the IsNullOrEmpty checks treat
                    // like null.
                    var firstName = reader["FirstName"]?.ToString() ?? "";
                    var lastName = reader["LastName"]?.ToString() ?? "";
                    var otherNames = reader["OtherName"]?.ToString();
                    var defaultClass = reader["DefaultClass"]?.ToString();
                    var defaultStream = reader["DefaultStream"]?.ToString();
                    var studentCategory = reader["Category"]?.ToString();

                    // StudentId and StudentNumber use typed getters, which throw on NULL, unlike
                    // the indexer reads. FullName puts the last name first: "Okello", "Ann",
                    // "Grace" gives "Okello Ann Grace", and without other names "Okello Ann".
                    students.Add(new StudentPhotoGridItemDTO
                    {
                        StudentId = reader.GetInt32(reader.GetOrdinal("StudentId")),
                        StudentNumber = reader.GetString(reader.GetOrdinal("StudentNumber")),
                        FirstName = firstName,
                        LastName = lastName,
                        OtherNames = otherNames,
                        Gender = reader["Gender"]?.ToString(),
                        DefaultClass = defaultClass,
                        DefaultStream = defaultStream,
                        DefaultHouse = reader["DefaultHouse"]?.ToString(),
                        Category = studentCategory,
                        FullName = $"{lastName} {firstName}{(string.IsNullOrEmpty(otherNames) ? "" : " " + otherNames)}",
                        PhotoFileName = ComputePhotoFileName(lastName, firstName, otherNames),
                        PhotoDirectory = ComputePhotoDirectory(defaultClass ?? "", defaultStream)
                    });
                }

                // The list is fully materialised, so nothing is read after the connection closes.
                return students;
            }
            finally
            {
                if (openedHere)
                    await connection.CloseAsync();
            }
        }

        public async Task<IEnumerable<StudentPhotoGroupedDTO>> GetGroupedStudentPhotosAsync(
            string? academicYear = null,
            string? term = null,
            string? className = null,
            string? stream = null,
            string? category = null)
        {
            var connection = _context.Database.GetDbConnection();
            var openedHere = connection.State != ConnectionState.Open;
            if (openedHere)
                await connection.OpenAsync();

            try
            {
                using var command = connection.CreateCommand();
                // This procedure takes no paging parameters, and @Search is always sent as NULL,
                // so this view has no text filter.
                command.CommandText = "enr_GetStudentsForPhotoGrid";
                command.CommandType = CommandType.StoredProcedure;

                AddParameter(command, "@AcademicYear", academicYear);
                AddParameter(command, "@Term", term);
                AddParameter(command, "@Class", className);
                AddParameter(command, "@Stream", stream);
                AddParameter(command, "@Category", category);
                AddParameter(command, "@Search", null);

                var students = new List<(StudentPhotoGridItemDTO Item, string? AcademicYear, string? Term)>();

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var firstName = reader["FirstName"]?.ToString() ?? "";
                    var lastName = reader["LastName"]?.ToString() ?? "";
                    // This procedure's column is OtherNames, plural. The row's AcademicYear and
                    // Term are kept beside the item in a tuple so that grouping can use them.
                    var otherNames = reader["OtherNames"]?.ToString();
                    var studentClass = reader["Class"]?.ToString();
                    var studentStream = reader["Stream"]?.ToString();
                    var studentCategory = reader["Category"]?.ToString();
                    var studentAcademicYear = reader["AcademicYear"]?.ToString();
                    var studentTerm = reader["Term"]?.ToString();

                    // DefaultHouse is not set on this path, so it keeps the DTO's default.
                    var student = new StudentPhotoGridItemDTO
                    {
                        StudentId = reader.GetInt32(reader.GetOrdinal("StudentId")),
                        StudentNumber = reader.GetString(reader.GetOrdinal("StudentNumber")),
                        FirstName = firstName,
                        LastName = lastName,
                        OtherNames = otherNames,
                        Gender = reader["Gender"]?.ToString(),
                        DefaultClass = studentClass,
                        DefaultStream = studentStream,
                        Category = studentCategory,
                        FullName = $"{lastName} {firstName}{(string.IsNullOrEmpty(otherNames) ? "" : " " + otherNames)}",
                        PhotoFileName = ComputePhotoFileName(lastName, firstName, otherNames),
                        PhotoDirectory = ComputePhotoDirectory(studentClass ?? "", studentStream)
                    };

                    students.Add((student, studentAcademicYear, studentTerm));
                }

                // The anonymous-type key compares its five members by value. Within a group,
                // students sort by LastName, then FirstName, with culture-sensitive string
                // comparison. Groups sort by class descending, then by stream and category, so
                // classes S4, S3, S1 come in that order.
                var grouped = students
                    .GroupBy(s => new { s.AcademicYear, s.Term, Class = s.Item.DefaultClass, Stream = s.Item.DefaultStream, s.Item.Category })
                    .Select(g => new StudentPhotoGroupedDTO
                    {
                        AcademicYear = g.Key.AcademicYear ?? "",
                        Term = g.Key.Term ?? "",
                        Class = g.Key.Class ?? "",
                        Stream = g.Key.Stream,
                        Category = g.Key.Category,
                        Students = g.Select(s => s.Item).OrderBy(s => s.LastName).ThenBy(s => s.FirstName).ToList()
                    })
                    .OrderByDescending(g => g.Class)
                    .ThenBy(g => g.Stream)
                    .ThenBy(g => g.Category);

                // grouped is a deferred query over the in-memory list, so enumerating it after the
                // connection closes works, and each enumeration repeats the grouping and sorting.
                return grouped;
            }
            finally
            {
                if (openedHere)
                    await connection.CloseAsync();
            }
        }

        public async Task<PhotoGridFilterOptionsDTO> GetFilterOptionsAsync()
        {
            var connection = _context.Database.GetDbConnection();
            var openedHere = connection.State != ConnectionState.Open;
            if (openedHere)
                await connection.OpenAsync();

            try
            {
                using var command = connection.CreateCommand();
                // The result sets are read in a fixed order (years, terms, classes, streams,
                // categories), each from its first column. Sets missing at the end leave the later
                // lists unfilled, and a set out of order fills the wrong list.
                command.CommandText = "enr_GetPhotoGridFilterOptions";
                command.CommandType = CommandType.StoredProcedure;

                var filterOptions = new PhotoGridFilterOptionsDTO();

                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    // GetString throws on NULL or non-text values, so every option column must
                    // hold non-null text.
                    filterOptions.AcademicYears.Add(reader.GetString(0));
                }

                if (await reader.NextResultAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        filterOptions.Terms.Add(reader.GetString(0));
                    }
                }

                if (await reader.NextResultAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        filterOptions.Classes.Add(reader.GetString(0));
                    }
                }

                if (await reader.NextResultAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        filterOptions.Streams.Add(reader.GetString(0));
                    }
                }

                if (await reader.NextResultAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        filterOptions.Categories.Add(reader.GetString(0));
                    }
                }

                return filterOptions;
            }
            finally
            {
                if (openedHere)
                    await connection.CloseAsync();
            }
        }

        /// <summary>
        /// The path is the base path plus the class folder plus the class name plus the stream when
        /// one is given. For example, class "S1A" and stream "EAST" with the defaults give
        /// D:\SCHOOLEASY_PHOTOS\CLASS\S1A\EAST.
        /// </summary>
        public string ComputePhotoDirectory(string className, string? stream)
        {
            // Path.Combine skips empty segments, so a student with no class, passed in as "", gets
            // the class-folder root itself, the base path joined with CLASS.
            var directory = Path.Combine(_photoBasePath, _classFolder, className);

            if (!string.IsNullOrEmpty(stream))
            {
                directory = Path.Combine(directory, stream);
            }

            return directory;
        }

        public string ComputePhotoFileName(string lastName, string firstName, string? otherNames)
        {
            // Upper-casing uses the invariant culture, so the result does not depend on the
            // server's locale. "Okello", "Ann", "Grace" gives OKELLO+ANN+GRACE, and OKELLO+ANN
            // with no other names. No extension is added, and spaces inside a name are kept.
            var baseName = $"{lastName.ToUpperInvariant()}+{firstName.ToUpperInvariant()}";

            if (!string.IsNullOrEmpty(otherNames))
            {
                baseName += $"+{otherNames.ToUpperInvariant()}";
            }

            return baseName;
        }

        private void AddParameter(DbCommand command, string name, object? value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            // ADO.NET tells a null Value apart from DBNull.Value, and only DBNull.Value sends SQL
            // NULL. The parameter type is left for the provider to infer from the value.
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }
    }
}
