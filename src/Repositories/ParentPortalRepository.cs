/*
 * Reads parent-portal data from SQL Server by calling stored procedures through ADO.NET and
 * copying each row into DTOs. The connection string is taken once from the EF Core context at
 * construction. Each public method then opens its own connection, command and reader, all disposed
 * when the method returns. AuthorizeStudentAsync resolves a parent, student and term into an
 * authorization object whose ids drive the finance, charge and payment queries. Attendance,
 * assessment and timetable take a student term id directly, and the private Get* helpers read
 * columns by name and turn database NULL into null or a fixed default.
 */
using System.Data;
using LanvoVik.Data;
using LanvoVik.DTOs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace LanvoVik.Repositories
{
    /// <summary>
    /// Holds no state but the connection string, so calls share no connection or reader and may run
    /// at the same time.
    /// </summary>
    public sealed class ParentPortalRepository : IParentPortalRepository
    {
        /// <summary>
        /// Only the string is kept, not the context, so every query here runs outside EF change
        /// tracking on its own SqlConnection.
        /// </summary>
        private readonly string _connectionString;
        private readonly ILogger<ParentPortalRepository> _logger;

        /// <summary>
        /// Throws InvalidOperationException when the context has no connection string. A
        /// configuration gap then fails when the repository is built, not on its first query.
        /// </summary>
        public ParentPortalRepository(
            SchoolDbContext context,
            ILogger<ParentPortalRepository> logger)
        {
            _connectionString =
                context.Database.GetConnectionString()
                ?? throw new InvalidOperationException(
                    "Database connection string was not found.");

            _logger = logger;
        }

        /// <summary>
        /// Builds the dashboard from one procedure call that returns seven result sets in a fixed
        /// order: parent, linked students, pending students, current term, term summary, holidays
        /// and announcements. Returns null when the first set has no row. If a later single-row set
        /// is empty, its property is left unassigned.
        /// </summary>
        public async Task<ParentPortalDashboardDTO?> GetDashboardAsync(
            int parentId,
            string academicYear,
            string term)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd  = new SqlCommand(
                "dbo.asst_OnlineParentDashboard", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", parentId);
            // Blank or whitespace-only year and term are sent as database NULL, not as empty text.
            // So "" and "   " reach the procedure the same way as a missing value.
            cmd.Parameters.AddWithValue("@AcademicYear",
                string.IsNullOrWhiteSpace(academicYear) ? DBNull.Value : academicYear);
            cmd.Parameters.AddWithValue("@Term",
                string.IsNullOrWhiteSpace(term) ? DBNull.Value : term);

            // The connection must be open before ExecuteReaderAsync. The using declarations
            // dispose reader, command and connection in reverse order at method exit.
            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new ParentPortalDashboardDTO();

            // Only the first row of the parent set is read. Any further rows are skipped when the
            // reader moves to the next set.
            if (await reader.ReadAsync())
            {
                result.Parent = new ParentPortalParentDTO
                {
                    ParentId = GetInt(reader, "ParentId"),
                    ParentName = GetString(reader, "ParentName") ?? "",
                    ParentNumber = GetString(reader, "ParentNumber") ?? "",
                    PhoneNumber = GetString(reader, "PhoneNumber"),
                    AlternativePhone = GetString(reader, "AlternativePhone"),
                    Email = GetString(reader, "Email"),
                    Address = GetString(reader, "Address"),
                    Occupation = GetString(reader, "Occupation"),
                    Status = GetString(reader, "Status"),
                    CreatedDate = GetDateTime(reader, "CreatedDate"),
                    ModifiedDate = GetNullableDateTime(reader, "ModifiedDate"),
                    Username = GetString(reader, "Username")
                };
            }
            else
            {
                // Leaving here skips every remaining result set, so a missing parent gives null
                // rather than an empty dashboard.
                return null;
            }

            // Each block advances exactly one result set. The order of these blocks must match the
            // order in which the procedure emits its sets, or columns are looked up in the wrong
            // set and GetOrdinal throws.
            await reader.NextResultAsync();
            // Linked students use MapStudent, which needs every enrolment column, including
            // StudentTermId and the class fields, to exist in this set.
            while (await reader.ReadAsync())
                result.Students.Add(MapStudent(reader));

            await reader.NextResultAsync();
            // Pending students use a separate mapper because this set carries RelationshipStatus
            // instead of LinkStatus and has no term or class columns.
            while (await reader.ReadAsync())
                result.PendingStudents.Add(MapPendingStudent(reader));

            await reader.NextResultAsync();
            // Only the first row is taken. The term id goes through GetInt, so a NULL id arrives
            // as 0.
            if (await reader.ReadAsync())
            {
                result.CurrentTerm = new ParentPortalTermDTO
                {
                    AcademicYear = GetString(reader, "AcademicYear") ?? "",
                    Term = GetString(reader, "Term") ?? "",
                    TermBegin = GetNullableDateTime(reader, "TermBegin"),
                    TermEnd = GetNullableDateTime(reader, "TermEnd"),
                    NextTermBegin = GetNullableDateTime(reader, "NextTermBegin"),
                    TermId = GetInt(reader, "TermId")
                };
            }

            await reader.NextResultAsync();
            // The day counts and ProgressPercentage fall back to 0 when NULL. A summary showing 0
            // may therefore mean no figure rather than a true zero.
            if (await reader.ReadAsync())
            {
                result.TermSummary = new ParentPortalTermSummaryDTO
                {
                    AcademicYear = GetString(reader, "AcademicYear") ?? "",
                    Term = GetString(reader, "Term") ?? "",
                    TermBegin = GetNullableDateTime(reader, "TermBegin"),
                    TermEnd = GetNullableDateTime(reader, "TermEnd"),
                    NextTermBegin = GetNullableDateTime(reader, "NextTermBegin"),
                    TotalDays = GetInt(reader, "TotalDays"),
                    DaysElapsed = GetInt(reader, "DaysElapsed"),
                    DaysRemaining = GetInt(reader, "DaysRemaining"),
                    DaysUntilStart = GetInt(reader, "DaysUntilStart"),
                    ProgressPercentage = GetDecimal(reader, "ProgressPercentage"),
                    Status = GetString(reader, "Status") ?? "",
                    Message = GetString(reader, "Message")
                };
            }

            await reader.NextResultAsync();
            // NULL StartDate or EndDate becomes DateTime.MinValue through GetDateTime, so callers
            // must treat that value as absent.
            while (await reader.ReadAsync())
            {
                result.Holidays.Add(new ParentPortalHolidayDTO
                {
                    Id = GetInt(reader, "Id"),
                    Title = GetString(reader, "Title") ?? "",
                    Description = GetString(reader, "Description"),
                    StartDate = GetDateTime(reader, "StartDate"),
                    EndDate = GetDateTime(reader, "EndDate"),
                    Type = GetString(reader, "Type") ?? ""
                });
            }

            await reader.NextResultAsync();
            // Announcements are added in the order the procedure returns them. No sorting or
            // filtering by IsPinned, priority or date happens here.
            while (await reader.ReadAsync())
            {
                result.Announcements.Add(new ParentPortalAnnouncementDTO
                {
                    AnnouncementId = GetInt(reader, "AnnouncementId"),
                    Title = GetString(reader, "Title") ?? "",
                    Message = GetString(reader, "Message") ?? "",
                    AnnouncementType = GetString(reader, "AnnouncementType") ?? "",
                    Priority = GetString(reader, "Priority") ?? "",
                    StartDate = GetDateTime(reader, "StartDate"),
                    EndDate = GetNullableDateTime(reader, "EndDate"),
                    IsPinned = GetBool(reader, "IsPinned"),
                    TargetAudience = GetString(reader, "TargetAudience"),
                    AttachmentPath = GetString(reader, "AttachmentPath"),
                    CreatedDate = GetDateTime(reader, "CreatedDate")
                });
            }

            return result;
        }

        /// <summary>
        /// Maps rows from the pending-students set into the same DTO as linked students. Every
        /// term, class and status field the set lacks is set to null, so callers can tell these
        /// rows apart by their null StudentTermId.
        /// </summary>
        private static ParentPortalStudentDTO MapPendingStudent(SqlDataReader reader)
        {
            return new ParentPortalStudentDTO
            {
                ParentStudentId    = GetInt(reader, "ParentStudentId"),
                StudentNumber      = GetString(reader, "StudentNumber") ?? "",
                StudentId          = GetNullableInt(reader, "StudentId"),
                StudentTermId      = null, // pending — no StudentTermId yet
                FirstName          = GetString(reader, "FirstName"),
                LastName           = GetString(reader, "LastName"),
                OtherName          = GetString(reader, "OtherName"),
                Gender             = GetString(reader, "Gender"),
                Relationship       = GetString(reader, "Relationship"),
                IsPrimary          = GetBool(reader, "IsPrimary"),
                CanReceiveSMS      = GetBool(reader, "CanReceiveSMS"),
                CanReceiveEmail    = GetBool(reader, "CanReceiveEmail"),
                LinkStatus         = GetString(reader, "RelationshipStatus"), // explicit mapping
                StudentStatus      = null,
                StudentTermStatus  = null,
                AcademicYear       = null,
                Term               = null,
                Class              = null,
                Stream             = null,
                Section            = null,
                Category           = null
            };
        }

        /// <summary>
        /// Runs the student-list procedure with the same blank-to-NULL handling as the dashboard.
        /// Every row is mapped through MapStudent, so the set must supply all of its columns.
        /// Returns an empty list when no rows come back.
        /// </summary>
        public async Task<List<ParentPortalStudentDTO>> GetStudentsAsync(
            int parentId,
            string academicYear,
            string term)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
            "dbo.asst_OnlineParentGetStudents", conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", parentId);
            cmd.Parameters.AddWithValue("@AcademicYear",
                string.IsNullOrWhiteSpace(academicYear) ? DBNull.Value : academicYear);
            cmd.Parameters.AddWithValue("@Term",
                string.IsNullOrWhiteSpace(term) ? DBNull.Value : term);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalStudentDTO>();

            while (await reader.ReadAsync())
            {
                result.Add(MapStudent(reader));
            }

            return result;
        }

        /// <summary>
        /// Resolves one student for a parent and term into the ids later used by GetFinanceAsync,
        /// GetFeeChargesAsync and GetPaymentsAsync. Unlike the dashboard and student list, year and
        /// term are passed exactly as given, with no blank-to-NULL conversion.
        /// </summary>
        public async Task<ParentPortalAuthorizationDTO?> AuthorizeStudentAsync(
            int parentId,
            string studentNumber,
            string academicYear,
            string term)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.asst_OnlineParentResolveStudent",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", parentId);
            cmd.Parameters.AddWithValue("@StudentNumber", studentNumber);
            cmd.Parameters.AddWithValue("@AcademicYear", academicYear);
            cmd.Parameters.AddWithValue("@Term", term);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            // No row gives null, so callers receive nothing rather than an object whose ids
            // default to 0.
            if (!await reader.ReadAsync())
            {
                return null;
            }

            // Only the first row is used. StudentId and StudentTermId go through GetInt, so NULL
            // becomes 0 here, where MapStudent would give null.
            return new ParentPortalAuthorizationDTO
            {
                ParentId = GetInt(reader, "ParentId"),
                ParentStudentId = GetInt(reader, "ParentStudentId"),
                StudentNumber = GetString(reader, "StudentNumber") ?? "",
                StudentId = GetInt(reader, "StudentId"),
                StudentTermId = GetInt(reader, "StudentTermId"),

                AcademicYear = GetString(reader, "AcademicYear") ?? "",
                Term = GetString(reader, "Term") ?? "",
                Class = GetString(reader, "Class"),
                Stream = GetString(reader, "Stream"),
                Section = GetString(reader, "Section"),
                Category = GetString(reader, "Category"),

                ParentStatus = GetString(reader, "ParentStatus"),
                LinkStatus = GetString(reader, "LinkStatus"),
                StudentStatus = GetString(reader, "StudentStatus"),
                StudentTermStatus = GetString(reader, "StudentTermStatus")
            };
        }
        /// <summary>
        /// Returns the lesson attendance rows for one student term. Either date bound may be left
        /// out and is then sent as NULL, leaving the procedure to decide what an open bound means.
        /// </summary>
        public async Task<List<ParentPortalAttendanceDTO>> GetAttendanceAsync(
            int studentTermId,
            DateTime? startDate = null,
            DateTime? endDate = null)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.sch_OnlineParentGetStudentAttendance",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);
            // .Date drops the time of day, so a start of 14:30 is sent as midnight of that day,
            // and the end bound also becomes midnight of its own day.
            cmd.Parameters.AddWithValue("@StartDate", startDate.HasValue ? startDate.Value.Date : DBNull.Value);
            cmd.Parameters.AddWithValue("@EndDate", endDate.HasValue ? endDate.Value.Date : DBNull.Value);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalAttendanceDTO>();

            while (await reader.ReadAsync())
            {
                // The four time fields are unboxed straight to TimeSpan by GetNullableTime, so
                // those columns must come back as SQL time values.
                result.Add(new ParentPortalAttendanceDTO
                {
                    LessonAttendanceId = GetInt(reader, "LessonAttendanceId"),
                    AttendanceDate = GetDateTime(reader, "AttendanceDate"),
                    TimetableId = GetInt(reader, "TimetableId"),
                    DayOfWeek = GetInt(reader, "DayOfWeek"),
                    PeriodNumber = GetInt(reader, "PeriodNumber"),
                    PeriodName = GetString(reader, "PeriodName"),
                    StartTime = GetNullableTime(reader, "StartTime"),
                    EndTime = GetNullableTime(reader, "EndTime"),
                    SubjectCode = GetString(reader, "SubjectCode"),
                    Status = GetString(reader, "Status"),
                    CheckInTime = GetNullableTime(reader, "CheckInTime"),
                    CheckOutTime = GetNullableTime(reader, "CheckOutTime"),
                    AttendanceSource = GetString(reader, "AttendanceSource"),
                    Remarks = GetString(reader, "Remarks")
                });
            }

            return result;
        }

        /// <summary>
        /// Returns one assessment row per subject for a student term. Overall scores and the
        /// separate paper 1 and paper 2 results are kept side by side.
        /// </summary>
        public async Task<List<ParentPortalAssessmentDTO>> GetAssessmentAsync(
        int studentTermId)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.asst_OnlineParentGetAssessment",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalAssessmentDTO>();

            while (await reader.ReadAsync())
            {
                // Column names such as Total_Score_P1 are renamed to DTO properties here. Scores
                // and points use the nullable reader, so an ungraded subject stays null rather
                // than showing 0.
                result.Add(new ParentPortalAssessmentDTO
                {
                    StudentTermId = GetInt(reader, "StudentTermId"),
                    StudentNumber = GetString(reader, "StudentNumber") ?? "",
                    SubjectCode = GetString(reader, "SubjectCode"),
                    SubjectName = GetString(reader, "SubjectName"),

                    TotalScore = GetNullableDecimal(reader, "Total_Score"),
                    Grade = GetString(reader, "Grade"),
                    Remark = GetString(reader, "Remark"),
                    Points = GetNullableDecimal(reader, "Points"),

                    Paper1Score = GetNullableDecimal(reader, "Total_Score_P1"),
                    Paper1Grade = GetString(reader, "Grade_P1"),
                    Paper1Remark = GetString(reader, "Remark_P1"),

                    Paper2Score = GetNullableDecimal(reader, "Total_Score_P2"),
                    Paper2Grade = GetString(reader, "Grade_P2"),
                    Paper2Remark = GetString(reader, "Remark_P2"),

                    StudentAverage = null,
                    SubjectCategory = GetString(reader, "SubjectCategory")
                });
            }

            return result;
        }

        /// <summary>
        /// Sends the parent id, student number and student term id from a prior
        /// AuthorizeStudentAsync result. Returns null when the procedure yields no row, and reads
        /// only the first row otherwise.
        /// </summary>
        public async Task<ParentPortalFinanceDTO?> GetFinanceAsync(
            ParentPortalAuthorizationDTO authorization)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.spfin_OnlineParentGetStudentFinance",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", authorization.ParentId);
            cmd.Parameters.AddWithValue("@StudentNumber", authorization.StudentNumber);
            cmd.Parameters.AddWithValue("@StudentTermId", authorization.StudentTermId);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            if (!await reader.ReadAsync())
                return null;

            // Every money field uses GetDecimal, so a NULL amount shows as 0. Balances are copied
            // as returned and are not recomputed from expected, paid or discount figures.
            return new ParentPortalFinanceDTO
            {
                StudentTermId             = GetInt(reader, "StudentTermId"),
                StudentNumber             = GetString(reader, "StudentNumber") ?? "",
                StudentName               = GetString(reader, "StudentName") ?? "",
                ClassName                 = GetString(reader, "ClassName"),
                Section                   = GetString(reader, "Section"),
                PaymentCode               = GetString(reader, "PaymentCode"),
                TotalExpected             = GetDecimal(reader, "TotalExpected"),
                TotalPaid                 = GetDecimal(reader, "TotalPaid"),
                OutstandingBalance        = GetDecimal(reader, "OutstandingBalance"),
                CarriedForwardAmount      = GetDecimal(reader, "CarriedForwardAmount"),
                DiscountAmount            = GetDecimal(reader, "DiscountAmount"),
                GrossOutstandingBalance   = GetDecimal(reader, "GrossOutstandingBalance"),
                PaymentStatus             = GetString(reader, "PaymentStatus")
            };
        }

        /// <summary>
        /// Lists the fee lines for the authorized student term. Only ParentId and StudentTermId are
        /// sent; the student number is not.
        /// </summary>
        public async Task<List<ParentPortalFeeChargeDTO>> GetFeeChargesAsync(
            ParentPortalAuthorizationDTO authorization)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.spfin_OnlineParentGetStudentCharges",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", authorization.ParentId);
            cmd.Parameters.AddWithValue("@StudentTermId", authorization.StudentTermId);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalFeeChargeDTO>();

            while (await reader.ReadAsync())
            {
                result.Add(new ParentPortalFeeChargeDTO
                {
                    FeeStructureId  = GetInt(reader, "FeeStructureId"),
                    FeeName         = GetString(reader, "FeeName") ?? "",
                    Description     = GetString(reader, "Description"),
                    Section         = GetString(reader, "Section"),
                    Amount          = GetDecimal(reader, "Amount"),
                    DueDate         = GetNullableDateTime(reader, "DueDate"),
                    IsOptional      = GetBool(reader, "IsOptional"),
                    ChargeSource    = GetString(reader, "ChargeSource")
                });
            }

            return result;
        }

        /// <summary>
        /// Lists payments for the authorized student term, using the same two parameters as the
        /// charge query. Rows keep the order the procedure returns them in.
        /// </summary>
        public async Task<List<ParentPortalPaymentDTO>> GetPaymentsAsync(
        ParentPortalAuthorizationDTO authorization)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.spfin_OnlineParentGetStudentPayments",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@ParentId", authorization.ParentId);
            cmd.Parameters.AddWithValue("@StudentTermId", authorization.StudentTermId);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalPaymentDTO>();

            while (await reader.ReadAsync())
            {
                result.Add(new ParentPortalPaymentDTO
                {
                    PaymentId       = GetInt(reader, "PaymentId"),
                    ReceiptNumber   = GetString(reader, "ReceiptNumber") ?? "",
                    PaymentDate     = GetDateTime(reader, "PaymentDate"),
                    PaymentMethod   = GetString(reader, "PaymentMethod") ?? "",
                    ReferenceNumber = GetString(reader, "ReferenceNumber"),
                    Amount          = GetDecimal(reader, "Amount"),
                    PaymentType     = GetString(reader, "PaymentType") ?? "",
                    Remarks         = GetString(reader, "Remarks")
                });
            }

            return result;
        }

        /// <summary>
        /// Returns the timetable slots for one student term, one row per period. Rows keep the
        /// order the procedure returns them in.
        /// </summary>
        public async Task<List<ParentPortalTimetableDTO>> GetTimetableAsync(
            int studentTermId)
        {
            using var conn = new SqlConnection(_connectionString);
            using var cmd = new SqlCommand(
                "dbo.sch_OnlineParentGetStudentTimetable",
                conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            cmd.Parameters.AddWithValue("@StudentTermId", studentTermId);

            await conn.OpenAsync();
            using var reader = await cmd.ExecuteReaderAsync();

            var result = new List<ParentPortalTimetableDTO>();

            while (await reader.ReadAsync())
            {
                result.Add(new ParentPortalTimetableDTO
                {
                    TimetableId = GetInt(reader, "TimetableId"),
                    AcademicYear = GetString(reader, "AcademicYear") ?? "",
                    Term = GetString(reader, "Term") ?? "",
                    Class = GetString(reader, "Class"),
                    Stream = GetString(reader, "Stream"),
                    Section = GetString(reader, "Section"),
                    Category = GetString(reader, "Category"),
                    DayOfWeek = GetInt(reader, "DayOfWeek"),
                    PeriodNumber = GetInt(reader, "PeriodNumber"),
                    PeriodName = GetString(reader, "PeriodName"),
                    StartTime = GetNullableTime(reader, "StartTime"),
                    EndTime = GetNullableTime(reader, "EndTime"),
                    SubjectCode = GetString(reader, "SubjectCode"),
                    Room = GetString(reader, "Room"),
                    LessonType = GetString(reader, "LessonType")
                });
            }

            return result;
        }

        /// <summary>
        /// Maps a full linked-student row, used by both the dashboard and GetStudentsAsync.
        /// StudentId and StudentTermId stay nullable here, so a student with no enrolment for the
        /// term keeps a null term id rather than 0.
        /// </summary>
        private static ParentPortalStudentDTO MapStudent(SqlDataReader reader)
        {
            return new ParentPortalStudentDTO
            {
                ParentStudentId = GetInt(reader, "ParentStudentId"),
                StudentNumber = GetString(reader, "StudentNumber") ?? "",
                StudentId = GetNullableInt(reader, "StudentId"),
                StudentTermId = GetNullableInt(reader, "StudentTermId"),
                FirstName = GetString(reader, "FirstName"),
                LastName = GetString(reader, "LastName"),
                OtherName = GetString(reader, "OtherName"),
                Gender = GetString(reader, "Gender"),
                Relationship = GetString(reader, "Relationship"),
                IsPrimary = GetBool(reader, "IsPrimary"),
                CanReceiveSMS = GetBool(reader, "CanReceiveSMS"),
                CanReceiveEmail = GetBool(reader, "CanReceiveEmail"),
                LinkStatus = GetString(reader, "LinkStatus"),
                StudentStatus = GetString(reader, "StudentStatus"),
                StudentTermStatus = GetString(reader, "StudentTermStatus"),
                AcademicYear = GetString(reader, "AcademicYear"),
                Term = GetString(reader, "Term"),
                Class = GetString(reader, "Class"),
                Stream = GetString(reader, "Stream"),
                Section = GetString(reader, "Section"),
                Category = GetString(reader, "Category")
            };
        }

        /// <summary>
        /// Each helper looks up the column position by name on every call. A name missing from the
        /// current result set makes GetOrdinal throw IndexOutOfRangeException. GetString also needs
        /// a text column and throws InvalidCastException for any other type.
        /// </summary>
        private static string? GetString(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        /// <summary>
        /// NULL becomes 0. Convert.ToInt32 accepts other numeric types: a bigint outside the int
        /// range throws OverflowException, and a decimal rounds to even, so 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        private static int GetInt(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? 0 : Convert.ToInt32(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Same conversion as GetInt, but NULL stays null instead of becoming 0.
        /// </summary>
        private static int? GetNullableInt(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? null : Convert.ToInt32(reader.GetValue(ordinal));
        }

        /// <summary>
        /// NULL becomes 0. Integer, float and money columns are all converted to decimal.
        /// </summary>
        private static decimal GetDecimal(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? 0 : Convert.ToDecimal(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Same conversion as GetDecimal, but NULL stays null so a missing score can be told apart
        /// from 0.
        /// </summary>
        private static decimal? GetNullableDecimal(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? null : Convert.ToDecimal(reader.GetValue(ordinal));
        }

        /// <summary>
        /// NULL becomes DateTime.MinValue, which callers must read as no date.
        /// </summary>
        private static DateTime GetDateTime(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? DateTime.MinValue : Convert.ToDateTime(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Same conversion as GetDateTime, but NULL stays null.
        /// </summary>
        private static DateTime? GetNullableDateTime(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? null : Convert.ToDateTime(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Uses a direct unboxing cast, not a conversion, so only a SQL time column works. A
        /// datetime column here throws InvalidCastException.
        /// </summary>
        private static TimeSpan? GetNullableTime(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return reader.IsDBNull(ordinal) ? null : (TimeSpan)reader.GetValue(ordinal);
        }

        /// <summary>
        /// NULL becomes false. Otherwise Convert.ToBoolean is used, so a bit column maps directly
        /// and a numeric column counts any nonzero value as true.
        /// </summary>
        private static bool GetBool(SqlDataReader reader, string name)
        {
            int ordinal = reader.GetOrdinal(name);
            return !reader.IsDBNull(ordinal) && Convert.ToBoolean(reader.GetValue(ordinal));
        }
    }
}
