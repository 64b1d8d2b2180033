/*
 * Checks timetable requests, turns their values into typed SQL parameters, runs one stored
 * procedure per operation through the repository, and reshapes the result sets that come back.
 * Every public method follows the same path: validate the input, build parameters with the Text,
 * Number, Bit, Date, Time and Json helpers, call Run, then pick result sets by position with Rows
 * or RequiredRow. The only state is the injected repository and one shared static JSON options
 * instance. Bad input raises ArgumentException before any database call. A result set that is
 * missing or has the wrong row count raises InvalidOperationException.
 */
using System.Data;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using LanvoVik.DTOs.Staff.Timetable;
using LanvoVik.Repositories.Staff.Timetable;

namespace LanvoVik.Services.Staff.Timetable;

public sealed class TimetableService : ITimetableService
{
    private readonly ITimetableRepository _repository;
    public TimetableService(ITimetableRepository repository)
    { _repository = repository; }
    public async Task<object> GetTermWeeksAsync(string academicYear, string term, CancellationToken cancellationToken)
    {
        // Text rejects an academic year longer than 20 characters or a term longer than 30 with
        // ArgumentException, before the procedure runs.
        var result=await Run("dbo.tt_GetTermWeeks",cancellationToken,Text("@AcademicYear",academicYear,20),Text("@Term",term,30));
        return Rows(result,0);
    }
    public async Task<object> GetSettingsAsync(string academicYear,string term,string schoolLevel,CancellationToken cancellationToken)
    {
        var result=await Run("dbo.tt_GetSettings",cancellationToken,
            Text("@AcademicYear",academicYear,20),Text("@Term",term,30),Text("@SchoolLevel",schoolLevel,30));
        // Result set 0 holds the teaching days and set 1 the periods. A procedure that returns
        // fewer than two sets makes Rows throw.
        return new{TeachingDays=Rows(result,0),Periods=Rows(result,1)};
    }
    public async Task<object> SaveSettingsAsync(TimetableSettingsSaveDTO request,CancellationToken cancellationToken)
    {
        // Null lists are rejected, but empty lists pass and are sent as "[]".
        if(request.TeachingDays==null||request.Periods==null)
            throw new ArgumentException("Teaching days and periods are required.");
        foreach(var period in request.Periods)
            if(period==null||period.EndTime<=period.StartTime)
                throw new ArgumentException("Every period requires valid start and end times.");
        // Both lists go to the procedure as JSON text built with web defaults, so property names
        // are camelCased; StartTime, for example, is sent as startTime.
        var result=await Run("dbo.tt_SaveSettings",cancellationToken,
            Text("@AcademicYear",request.AcademicYear,20),Text("@Term",request.Term,30),
            Text("@SchoolLevel",request.SchoolLevel,30),Json("@TeachingDaysJson",request.TeachingDays),
            Json("@PeriodsJson",request.Periods));
        return new{TeachingDays=Rows(result,0),Periods=Rows(result,1)};
    }
    public async Task<object> GetRoomsAsync(bool activeOnly,CancellationToken cancellationToken)
    {
        var result=await Run("dbo.tt_GetRooms",cancellationToken,Bit("@ActiveOnly",activeOnly));
        return Rows(result,0);
    }
    public async Task<object> SaveRoomAsync(TimetableRoomSaveDTO request,CancellationToken cancellationToken)
    {
        // Number sends a null value as DBNull, and Text does the same for null strings.
        var result=await Run("dbo.tt_SaveRoom",cancellationToken,Number("@RoomId",request.RoomId),
            Text("@RoomCode",request.RoomCode,30),Text("@RoomName",request.RoomName,100),
            Text("@RoomType",request.RoomType,50),Number("@Capacity",request.Capacity),Bit("@IsActive",request.IsActive));
        // RequiredRow demands exactly one row in the first result set, so zero rows or two rows
        // both throw.
        return RequiredRow(result);
    }
    public async Task<object> GetTeacherWeekAsync(int staffTermlyId,DateOnly weekStart,CancellationToken cancellationToken)
    {
        ValidateWeek(staffTermlyId,weekStart);
        var result=await Run("dbo.tt_GetTeacherWeek",cancellationToken,
            Number("@StaffTermlyId",staffTermlyId),Date("@WeekStart",weekStart));
        // The teacher record must be the single row of set 0, and the lessons come from set 1.
        return new{Teacher=RequiredRow(result),Lessons=Rows(result,1)};
    }
    public async Task<object> SaveTeacherWeekAsync(TeacherWeekSaveDTO request,string username,bool validateOnly,CancellationToken cancellationToken)
    {
        ValidateWeek(request.StaffTermlyId,request.WeekStart);
        if(request.Lessons==null)
            throw new ArgumentException("Lessons must be an array.");
        foreach(var lesson in request.Lessons)
        {
            if(lesson==null) throw new ArgumentException("A lesson cannot be null.");
            // A default DateOnly is treated as a missing date.
            if(lesson.LessonDate==default) throw new ArgumentException("Every lesson requires a date.");
            if(lesson.StaffAllocationId<=0||lesson.PeriodId<=0)
                throw new ArgumentException("Every lesson requires an allocation and period.");
            // A new lesson must carry null rather than zero, and an existing lesson must carry a
            // positive ID.
            if(lesson.LessonId.HasValue&&lesson.LessonId.Value<=0)
                throw new ArgumentException("Use null for a new lesson ID.");
            if(lesson.RoomId.HasValue&&lesson.RoomId.Value<=0)
                throw new ArgumentException("Use null when no room is selected.");
        }
        // Stays null when no ExpectedVersion is given and is then sent as DBNull.
        byte[]? bytes=null;
        if(request.ExpectedVersion!=null)
        {
            // FormatException is rethrown as ArgumentException so callers see the same exception
            // type as for every other validation failure.
            try{bytes=Convert.FromBase64String(request.ExpectedVersion);}
            catch(FormatException){throw new ArgumentException("ExpectedVersion must be a Base64 value.");}
            // The value must decode to exactly the eight bytes of the Binary(8) parameter. A
            // 12-character Base64 string with one '=' pad decodes to 8 bytes and passes, while a
            // 4-character string decodes to 3 and is rejected.
            if(bytes.Length!=8)
                throw new ArgumentException("ExpectedVersion must represent eight bytes.");
        }
        // The same parameters are sent whether validateOnly is true or false; only the
        // @ValidateOnly bit differs.
        var result=await Run("dbo.tt_SaveTeacherWeek",cancellationToken,
            Number("@StaffTermlyId",request.StaffTermlyId),Date("@WeekStart",request.WeekStart),
            Json("@LessonsJson",request.Lessons),Text("@Username",username,100),
            new SqlParameter("@ExpectedVersion",SqlDbType.Binary,8){Value=(object?)bytes ?? DBNull.Value},
            Bit("@ValidateOnly",validateOnly));
        return RequiredRow(result);
    }
    public async Task<object> GetAllocationProgressAsync(int staffTermlyId,DateOnly weekStart,CancellationToken cancellationToken)
    {
        ValidateWeek(staffTermlyId,weekStart);
        var result=await Run("dbo.tt_GetAllocationProgress",cancellationToken,
            Number("@StaffTermlyId",staffTermlyId),Date("@WeekStart",weekStart));
        return Rows(result,0);
    }
    public async Task<object> GetWeekBlocksAsync(int staffTermlyId,DateOnly weekStart,CancellationToken cancellationToken)
    {
        ValidateWeek(staffTermlyId,weekStart);
        var result=await Run("dbo.tt_GetWeekBlocks",cancellationToken,
            Number("@StaffTermlyId",staffTermlyId),Date("@WeekStart",weekStart));
        // The three result sets are read by position: lessons, week unavailability, then term
        // unavailability.
        return new{Lessons=Rows(result,0),Unavailability=Rows(result,1),TermUnavailability=Rows(result,2)};
    }
    public async Task<object> AddUnavailableAsync(TeacherUnavailableSaveDTO request,string username,CancellationToken cancellationToken)
    {
        // A zero-length interval fails, as does a default date.
        if(request.UnavailableDate==default||request.EndTime<=request.StartTime)
            throw new ArgumentException("Provide a valid date and time interval.");
        var result=await Run("dbo.tt_AddTeacherUnavailable",cancellationToken,Number("@StaffTermlyId",request.StaffTermlyId),
            Date("@UnavailableDate",request.UnavailableDate),Time("@StartTime",request.StartTime),Time("@EndTime",request.EndTime),
            Text("@Username",username,100),Text("@Reason",request.Reason,500));
        return RequiredRow(result);
    }
    public async Task<object> RemoveUnavailableAsync(int unavailableId,int staffTermlyId,CancellationToken cancellationToken)
    {
        if(unavailableId<=0||staffTermlyId<=0) throw new ArgumentException("Valid unavailability and staff term IDs are required.");
        var result=await Run("dbo.tt_RemoveTeacherUnavailable",cancellationToken,Number("@UnavailableId",unavailableId),Number("@StaffTermlyId",staffTermlyId));
        return RequiredRow(result);
    }
    public async Task<object> GetClassWeekAsync(string academicYear,string term,DateOnly weekStart,string className,string stream,string category,string section,CancellationToken cancellationToken)
    {
        // The constant 1 only satisfies the positive-ID check, so just the Monday rule applies to
        // this call.
        ValidateWeek(1,weekStart);
        var result=await Run("dbo.tt_GetClassWeek",cancellationToken,Text("@AcademicYear",academicYear,20),Text("@Term",term,30),
            Date("@WeekStart",weekStart),Text("@ClassName",className,100),Text("@Stream",stream,100),Text("@Category",category,100),Text("@Section",section,100));
        return Rows(result,0);
    }
    /// <summary>
    /// Run is the only route to the repository. It returns every result set as a list of rows, and
    /// each row is a column-name dictionary.
    /// </summary>
    private Task<List<List<Dictionary<string,dynamic?>>>> Run(string procedure,CancellationToken cancellationToken,params SqlParameter[] parameters)
    { return _repository.ExecuteAsync(procedure,parameters,cancellationToken); }
    private static List<Dictionary<string,dynamic?>> Rows(List<List<Dictionary<string,dynamic?>>> result,int index)
    {
        // Callers pass only the constant indexes 0 to 2, so only the upper bound is checked.
        if(index>=result.Count) throw new InvalidOperationException("The stored procedure returned an unexpected result shape.");
        return result[index];
    }
    private static Dictionary<string,dynamic?> RequiredRow(List<List<Dictionary<string,dynamic?>>> result)
    {
        var rows = Rows(result,0);
        if(rows.Count != 1) throw new InvalidOperationException("The stored procedure did not return one expected record.");
        return rows[0];
    }
    /// <summary>
    /// Web defaults mean camelCase property names, and one instance is reused by every Json call.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions=new JsonSerializerOptions(JsonSerializerDefaults.Web);
    private static void ValidateWeek(int staffTermlyId,DateOnly weekStart)
    {
        if(staffTermlyId<=0) throw new ArgumentException("A valid staff term assignment is required.");
        // DateOnly's default value falls on a Monday, which is why it needs its own check; a
        // Tuesday start is rejected by the DayOfWeek test.
        if(weekStart==default||weekStart.DayOfWeek!=DayOfWeek.Monday)
            throw new ArgumentException("WeekStart must be a Monday.");
    }
    private static SqlParameter Text(string name,string? value,int size)
    {
        // The message drops the '@', so an over-long "@RoomCode" gives "RoomCode is too long.".
        // Length counts UTF-16 characters.
        if(value!=null && value.Length>size) throw new ArgumentException($"{name.TrimStart('@')} is too long.");
        return new SqlParameter(name,SqlDbType.NVarChar,size){Value=(object?)value ?? DBNull.Value};
    }
    private static SqlParameter Number(string name,int? value)
    { return new SqlParameter(name,SqlDbType.Int){Value=(object?)value ?? DBNull.Value}; }
    private static SqlParameter Bit(string name,bool value)
    { return new SqlParameter(name,SqlDbType.Bit){Value=value}; }
    private static SqlParameter Date(string name,DateOnly value)
    { return new SqlParameter(name,SqlDbType.Date){Value=value.ToDateTime(TimeOnly.MinValue)}; }
    private static SqlParameter Time(string name,TimeOnly value)
    { return new SqlParameter(name,SqlDbType.Time){Scale=0,Value=value.ToTimeSpan()}; }
    /// <summary>
    /// Size -1 declares nvarchar(max), so the JSON gets no length check like the one in Text. A
    /// null value serializes to the text "null" rather than DBNull.
    /// </summary>
    private static SqlParameter Json<T>(string name,T value)
    { return new SqlParameter(name,SqlDbType.NVarChar,-1){Value=JsonSerializer.Serialize(value,JsonOptions)}; }
}
