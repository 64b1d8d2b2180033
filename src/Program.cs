/*
 * Configures and runs a web API host, then runs a one-off database initialization in the
 * background. A console and rolling-file logger is created before anything else, and the whole
 * startup runs inside one try block, so any failure is logged as fatal and sets exit code 1. The
 * builder registers the SQL Server context, scoped repository and service pairs, JWT bearer
 * authentication, CORS, Swagger and health checks; the built app then wires middleware in a fixed
 * order and blocks in Run. StartupInitializationService waits two seconds after start, resolves
 * the initializer from its own scope and runs it once.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using LanvoVik.Data;
using LanvoVik.Repositories;
using LanvoVik.Repositories.Admin;
using LanvoVik.Services.Master;
using LanvoVik.Repositories.Basic;
using LanvoVik.Repositories.Assessment; 
using LanvoVik.Repositories.Staff; 
using LanvoVik.Repositories.Staff.Timetable;
using LanvoVik.Repositories.Parents;
using LanvoVik.Repositories.Attendance;
using LanvoVik.Repositories.Master;
using LanvoVik.Repositories.Students;
using LanvoVik.Services;
using LanvoVik.Services.Admin;
using LanvoVik.Services.Staff;
using LanvoVik.Services.Staff.Timetable;
using LanvoVik.Services.Basic;
using LanvoVik.Services.Parents;
using LanvoVik.Services.Assessment;
using LanvoVik.Services.Attendance;
using LanvoVik.Services.Students;
using LanvoVik.Services.Updates;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.FileProviders;
using LanvoVik.Services.Finance;
using LanvoVik.Repositories.Finance;

// Bootstrap logger early to capture startup problems
var bootstrapLogDir = @"C:\Dradebex\Logs";
// If the log folder is missing, creation is attempted; any failure switches logging to the
// executable's folder so the file sink always has a target.
if (!Directory.Exists(bootstrapLogDir))
{
    try { Directory.CreateDirectory(bootstrapLogDir); }
    catch { bootstrapLogDir = AppContext.BaseDirectory; }
}
// Created before the host builder so configuration and DI errors are captured. The file sink
// inserts the date before the extension of "log-.txt", starts a new file each day or whenever one
// reaches 1 GB, and keeps the newest 30 files.
Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Information()
    .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
    .WriteTo.File(
        Path.Combine(bootstrapLogDir, "log-.txt"),
        rollingInterval: RollingInterval.Day, // one file per day
        retainedFileCountLimit: 30,
        fileSizeLimitBytes: 1024L * 1024 * 1024, // 1 GB
        rollOnFileSizeLimit: true,
        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
    .CreateLogger();

// Everything from builder creation to app.Run sits in this try, so both startup errors and errors
// that end Run reach the fatal handler below.
try
{
    Log.Information("Starting Dradebex API...");

    // Content root is the executable's folder rather than the process working directory, which for
    // a Windows service is not the install folder; appsettings files are found relative to it.
    var options = new WebApplicationOptions
    {
        Args = args,
        ContentRootPath = AppContext.BaseDirectory // Use AppContext.BaseDirectory
    };

    var builder = WebApplication.CreateBuilder(options);
    
    // ✅ Force current directory to be executables folder (important for some services)
    Directory.SetCurrentDirectory(AppContext.BaseDirectory);

    // ✅ Enable Windows Service Mode
    var isWindowsService = WindowsServiceHelpers.IsWindowsService();
    // UseWindowsService only takes effect when the process was started by the service manager; run
    // from a console it leaves the host unchanged.
    builder.Host
        .UseWindowsService(options =>
        {
            options.ServiceName = "SchoolEasyApi";
        });
    // Listens over plain HTTP on port 5000 on every IPv4 interface, so the API is reachable from
    // other machines as well as localhost.
    builder.WebHost.UseUrls("http://0.0.0.0:5000"); // Bind to ensure external access (localhost + IP)

    // ✅ Replace default logging with Serilog
    builder.Host.UseSerilog();

    // Add logging services
    builder.Logging.AddConsole();
    builder.Logging.AddDebug();

    // Add services to the container
    builder.Services.AddControllers();

    // ✅ Connection string profile - use RemoteConnection by default
    var connectionStringName = builder.Configuration["Database:ConnectionStringName"]
        ?? "RemoteConnection"; // Default to RemoteConnection for production deployment

    // Get the actual connection string from the profile
    var connectionString = builder.Configuration.GetConnectionString(connectionStringName);
    // A missing or empty connection string throws here; the outer catch logs it as fatal and the
    // process exits with code 1 before the host is built.
    if (string.IsNullOrEmpty(connectionString))
    {
        throw new InvalidOperationException($"Connection string '{connectionStringName}' not found in configuration.");
    }

    // Only the profile name is logged, never the connection string itself.
    Log.Information("Using connection string profile: {ConnectionStringName}", connectionStringName);

    // Registered as scoped, so each request gets one SchoolDbContext that every repository in that
    // request shares.
    builder.Services.AddDbContext<SchoolDbContext>(options =>
    {
        options.UseSqlServer(connectionString, sqlOptions =>
        {
            // Transient SQL Server errors are retried up to 5 times with delays capped at 30
            // seconds; null adds no error numbers beyond the built-in transient list. With this
            // strategy, code that opens its own transaction must run it through the context's
            // execution strategy, or EF Core throws.
            sqlOptions.EnableRetryOnFailure(
                maxRetryCount: 5,
                maxRetryDelay: TimeSpan.FromSeconds(30),
                errorNumbersToAdd: null);
        });
    });

    // Register repositories -- Repository + DbContext
    builder.Services.AddScoped<LanvoVik.Repositories.Basic.IStudentBasicRepository, LanvoVik.Repositories.Assessment.StudentBasicRepositorySP>();
    // All repositories are scoped to match the DbContext lifetime; they must not be injected into
    // singletons such as StoredProcedureUpdater, because that would hold one context for the whole
    // process.
    builder.Services.AddScoped<LanvoVik.Repositories.Basic.IStudentMasterRepository, LanvoVik.Repositories.Basic.StudentMasterRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IMarksRepository, LanvoVik.Repositories.Assessment.MarksRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.Attendance.IAttendanceRepository, LanvoVik.Repositories.Attendance.AttendanceRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.Finance.IFinanceRepository, LanvoVik.Repositories.Finance.FinanceRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.ILookupRepository, LanvoVik.Repositories.LookupRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IReportsRepository, LanvoVik.Repositories.Assessment.ReportsRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IPublicHolidayRepository, LanvoVik.Repositories.Assessment.PublicHolidayRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IOptionalSubjectsRepository, LanvoVik.Repositories.Assessment.OptionalSubjectsRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.Attendance.IAttendanceSessionRepository, LanvoVik.Repositories.Attendance.AttendanceSessionRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IPaperRepository, LanvoVik.Repositories.Assessment.PaperRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Attendance.IAttendanceAutoRepository, LanvoVik.Repositories.Attendance.AttendanceAutoRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.Admin.IAdminRepository, LanvoVik.Repositories.Admin.AdminRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Master.IStaffMasterRepository, LanvoVik.Repositories.Master.StaffMasterRepositorySP>();
    builder.Services.AddScoped<LanvoVik.Repositories.ICommentRepository, LanvoVik.Repositories.CommentRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.IGradeScaleRepository, LanvoVik.Repositories.GradeScaleRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.IReportCacheRepository, LanvoVik.Repositories.ReportCacheRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Admin.IUserRepository, LanvoVik.Repositories.Admin.UserRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Parents.IParentRepository, LanvoVik.Repositories.Parents.ParentRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.IParentPortalRepository, LanvoVik.Repositories.ParentPortalRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Staff.IStaffRepository, LanvoVik.Repositories.Staff.StaffRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Staff.Timetable.ITimetableRepository, LanvoVik.Repositories.Staff.Timetable.TimetableRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Staff.IStaffPortalRepository, LanvoVik.Repositories.Staff.StaffPortalRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IAssessmentConfigurationRepository, LanvoVik.Repositories.Assessment.AssessmentConfigurationRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Students.IStudentPortalRepository, LanvoVik.Repositories.Students.StudentPortalRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.IAssessmentRepository, LanvoVik.Repositories.Assessment.AssessmentRepository>();
    builder.Services.AddScoped<LanvoVik.Repositories.Assessment.ISubjectRepository, LanvoVik.Repositories.Assessment.SubjectRepository>();
    
    // Register services -- Services + Service
    builder.Services.AddScoped<LanvoVik.Services.Basic.IStudentBasicService, LanvoVik.Services.Basic.StudentBasicService>();
    // Services are scoped as well, built per request on top of the repositories above, so one
    // request's service calls share repositories and one DbContext.
    builder.Services.AddScoped<LanvoVik.Services.Master.IStudentMasterService, LanvoVik.Services.Master.StudentMasterService>();
    builder.Services.AddScoped<LanvoVik.Services.Master.IStudentPhotoService, LanvoVik.Services.Master.StudentPhotoService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.ISubjectService, LanvoVik.Services.Assessment.SubjectService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IMarksService, LanvoVik.Services.Assessment.MarksService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IPaperService, LanvoVik.Services.Assessment.PaperService>();
    builder.Services.AddScoped<LanvoVik.Services.Attendance.IAttendanceService, LanvoVik.Services.Attendance.AttendanceService>();
    builder.Services.AddScoped<LanvoVik.Services.Finance.IFinanceService, LanvoVik.Services.Finance.FinanceService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IReportsService, LanvoVik.Services.Assessment.ReportsService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IPublicHolidayService, LanvoVik.Services.Assessment.PublicHolidayService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IOptionalSubjectsService, LanvoVik.Services.Assessment.OptionalSubjectsService>();
    builder.Services.AddScoped<LanvoVik.Services.Attendance.IAttendanceSessionService, LanvoVik.Services.Attendance.AttendanceSessionService>();
    builder.Services.AddScoped<LanvoVik.Services.Attendance.IAttendanceAutoSessionService, LanvoVik.Services.Attendance.AttendanceAutoService>();
    builder.Services.AddScoped<LanvoVik.Services.Admin.IAdminService, LanvoVik.Services.Admin.AdminService>();
    builder.Services.AddScoped<LanvoVik.Services.Master.IStaffMasterService, LanvoVik.Services.Master.StaffMasterService>();
    builder.Services.AddScoped<LanvoVik.Services.ICommentService, LanvoVik.Services.CommentService>();
    builder.Services.AddScoped<LanvoVik.Services.IGradeScaleService, LanvoVik.Services.GradeScaleService>();
    builder.Services.AddScoped<LanvoVik.Services.IReportCacheService, LanvoVik.Services.ReportCacheService>();
    builder.Services.AddScoped<LanvoVik.Services.Admin.IUserService, LanvoVik.Services.Admin.UserService>();
    builder.Services.AddScoped<LanvoVik.Services.Parents.IParentService, LanvoVik.Services.Parents.ParentService>();
    builder.Services.AddScoped<LanvoVik.Services.IParentPortalService, LanvoVik.Services.ParentPortalService>();
    builder.Services.AddScoped<LanvoVik.Services.Staff.IStaffService, LanvoVik.Services.Staff.StaffService>();
    builder.Services.AddScoped<LanvoVik.Services.Staff.Timetable.ITimetableService, LanvoVik.Services.Staff.Timetable.TimetableService>();
    builder.Services.AddScoped<LanvoVik.Services.Staff.IStaffPortalService, LanvoVik.Services.Staff.StaffPortalService>();
    builder.Services.AddScoped<LanvoVik.Services.Assessment.IAssessmentConfigurationService, LanvoVik.Services.Assessment.AssessmentConfigurationService>();
    builder.Services.AddScoped<LanvoVik.Services.Students.IStudentPortalService, LanvoVik.Services.Students.StudentPortalService>();
    builder.Services.AddScoped<LanvoVik.Services.ISyncService, LanvoVik.Services.SyncService>();
    builder.Services.AddScoped<LanvoVik.Services.IFeatureFlagService, LanvoVik.Services.FeatureFlagService>();
    builder.Services.AddScoped<LanvoVik.Services.IApiVersioningService, LanvoVik.Services.ApiVersioningService>();
    // Lets scoped services read the current HttpContext, such as the user's claims, without it
    // being passed in.
    builder.Services.AddHttpContextAccessor();
    
    // ✅ Register Stored Procedure updater service
    builder.Services.AddSingleton<LanvoVik.Services.StoredProcedureUpdater>();
    // Scoped, so the singleton hosted service cannot take it by constructor;
    // StartupInitializationService creates its own scope to resolve it.
    builder.Services.AddScoped<LanvoVik.Services.DatabaseInitializationService>();

    builder.Services.AddHostedService<StartupInitializationService>();

    // ✅ Only Schedule Auto Update When Running as Windows Service
    if (isWindowsService)
    {
        // Registered only in service mode, so console and development runs never schedule updates.
        // The updater is a singleton, so the hosted service and any other consumer share one
        // instance.
        builder.Services.AddSingleton<LanvoVik.Services.Updates.ApiAutoUpdateService>();
        builder.Services.AddHostedService<LanvoVik.Services.Updates.ApiAutoUpdateHostedService>();
    }

    // Configure JSON options to handle property name mapping
    builder.Services.AddControllers()
        .AddJsonOptions(options =>
        {
            // Properties are written in camelCase, null properties are omitted from responses, and
            // enums are read and written as their names rather than numbers; clients depend on all
            // three.
            options.JsonSerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
            options.JsonSerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
            options.JsonSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        });

    // Add Swagger/OpenAPI
    builder.Services.AddEndpointsApiExplorer();
    // A single "v1" document is generated; its JSON path must match the endpoint registered for
    // the UI further down.
    builder.Services.AddSwaggerGen(options =>
    {
        options.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
        {
            Title = "SchoolEasy API",
            Version = "v1",
            Description = "A comprehensive school information and management system API using Stored Procedures"
        });

        // Include XML comments - use AppContext.BaseDirectory
        var xmlFilename = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.xml";
        // The XML file name follows the assembly name and is looked up next to the executable, so
        // the project must emit its documentation file to the output folder.
        options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFilename));
    });

    // Add CORS
    builder.Services.AddCors(options =>
    {
        // The policy name must match the string passed to UseCors below; it permits any origin,
        // method and header.
        options.AddPolicy("AllowAll", policy =>
        {
            policy.AllowAnyOrigin()
                  .AllowAnyMethod()
                  .AllowAnyHeader();
        });
    });

    // Add Health Checks
    builder.Services.AddHealthChecks();

    // Both are registered as concrete classes, so consumers must ask for AuthRepository and
    // JwtTokenService themselves, not an interface.
    builder.Services.AddScoped<LanvoVik.Repositories.AuthRepository>();
    builder.Services.AddScoped<JwtTokenService>();

    // "Bearer" is both the default scheme and the handler's name, so [Authorize] without a scheme
    // uses this JWT handler.
    builder.Services.AddAuthentication("Bearer")
        .AddJwtBearer("Bearer", options =>
        {
            // The signing key is the UTF-8 bytes of Jwt:Key. Tokens are accepted only if they were
            // signed with these same bytes, carry exactly the configured issuer and audience, and
            // are within their lifetime.
            var keyBytes = Encoding.UTF8.GetBytes(builder.Configuration["Jwt:Key"]!);
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidIssuer = builder.Configuration["Jwt:Issuer"],
                ValidAudience = builder.Configuration["Jwt:Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(keyBytes)
            };
        });

    builder.Services.AddAuthorization();

    // After Build the service collection is fixed; any registration must come before this line.
    var app = builder.Build();

    // ✅ Ensure photo directory is served as static files so clients can GET /photos/{filename}
    var photoBasePath = builder.Configuration["PhotoSettings:BasePath"];
    // Photos are served under /photos only if the setting is present and the folder exists at
    // startup; a folder created later is not picked up until restart. Because this runs before
    // authentication, photo files need no token.
    if (!string.IsNullOrWhiteSpace(photoBasePath) && Directory.Exists(photoBasePath))
    {
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(photoBasePath),
            RequestPath = "/photos"
        });
    }

    // Configure the HTTP request pipeline
    if (app.Environment.IsDevelopment())
    {
        // Swagger JSON and UI are exposed only in the Development environment, at /swagger.
        app.UseSwagger();
        app.UseSwaggerUI(options =>
        {
            options.SwaggerEndpoint("/swagger/v1/swagger.json", "SchoolEasy API v1");
            options.RoutePrefix = "swagger";
        });
    }

    // Order matters: CORS must run before authentication and authorization so cross-origin
    // preflight requests get their headers, and authentication must set the user before
    // authorization checks it.
    app.UseCors("AllowAll");
    app.UseAuthentication();
    app.UseAuthorization();
    app.MapControllers();
    // Returns the built-in health status; no custom checks are registered, so it reports healthy
    // whenever the app is serving requests.
    app.MapHealthChecks("/health");

    Log.Information("Kestrel starting...");
    // Blocks until the host shuts down, whether on a console signal or a service stop.
    app.Run();
}
catch (Exception ex)
{
    // Logged as fatal and the exit code set to 1, so a service manager or script sees the run as
    // failed.
    Log.Fatal(ex, "API failed to start");
    Environment.ExitCode = 1;
}
finally
{
    // Flushes buffered log events to the file, so the last messages, including the fatal error,
    // are not lost on exit.
    Log.CloseAndFlush();
}

/// <summary>
/// Hosted service that runs once after the host starts and triggers database initialization without
/// delaying Kestrel startup.
/// </summary>
public class StartupInitializationService : BackgroundService
{
    /// <summary>
    /// The root provider; scoped services cannot be resolved from it directly, so ExecuteAsync
    /// creates a scope.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly ILogger<StartupInitializationService> _logger;
    public StartupInitializationService(IServiceProvider services, ILogger<StartupInitializationService> logger)
    {
        _services = services;
        _logger = logger;
    }

    protected override async System.Threading.Tasks.Task ExecuteAsync(System.Threading.CancellationToken stoppingToken)
    {
        // The two-second wait lets the host finish starting first. If shutdown begins during the
        // wait, the delay throws before the try and initialization is skipped.
        await System.Threading.Tasks.Task.Delay(2000, stoppingToken);
        try
        {
            // The scope and the DbContext it created are disposed when the try block ends, after
            // initialization completes.
            using var scope = _services.CreateScope();
            var initializer = scope.ServiceProvider.GetRequiredService<LanvoVik.Services.DatabaseInitializationService>();
            // Runs once with no retry; if it fails, the database stays as it was until the next
            // start.
            await initializer.InitializeDatabaseAsync();
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so a failed initialization does not stop the
            // host; the API keeps serving requests.
            _logger.LogError(ex, "Initialization failed.");
        }
    }
}
