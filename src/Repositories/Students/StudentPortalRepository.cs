/*
 * Reads and writes student portal logins in SQL Server with hand-written ADO.NET commands, using
 * the connection string taken from the EF context. The login query joins the account, the active
 * student and that student's latest active term into one row. MapProfile turns that row into a
 * profile DTO. Provisioning and password changes share one parameterised execution helper, and
 * each call opens its own connection.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Students;
using System.Data;

namespace LanvoVik.Repositories.Students;

public sealed class StudentPortalRepository : IStudentPortalRepository
{
    private readonly string _connectionString;
    /// <summary>
    /// Only the connection string is kept from the context, so these commands run outside EF change
    /// tracking. A context with no connection string fails at construction.
    /// </summary>
    public StudentPortalRepository(SchoolDbContext context) { _connectionString = context.Database.GetConnectionString()??throw new InvalidOperationException("Database connection string was not found."); }
    public async Task<(string PasswordHash,bool MustChangePassword,StudentPortalProfileDto Profile)?> GetLoginAsync(string studentNumber,CancellationToken ct=default)
    {
        // A row comes back only when both the account and the student are ACTIVE. OUTER APPLY
        // picks the newest active term by Term_Begin, then StudentTermId, and leaves the term
        // columns NULL when there is none. The column order must match MapProfile's offsets from
        // 2.
        const string sql=@"SELECT a.PasswordHash, a.MustChangePassword,
       s.StudentId, s.StudentNumber, s.FirstName, s.LastName, s.OtherName, s.Gender, s.DefaultHouse,
       t.StudentTermId, t.AcademicYear, t.Term, t.Class, t.Stream, t.Section, t.Category
FROM dbo.StudentPortalAccount a
INNER JOIN dbo.asst_StudentMaster s ON s.StudentNumber = a.StudentNumber AND s.Status = 'ACTIVE'
OUTER APPLY (
    SELECT TOP (1) * FROM dbo.asst_StudentTerm
    WHERE StudentNumber = s.StudentNumber AND Status = 'ACTIVE'
    ORDER BY Term_Begin DESC, StudentTermId DESC
) t
WHERE a.StudentNumber = @StudentNumber AND a.Status = 'ACTIVE';";
        await using var connection=new SqlConnection(_connectionString);
        await using var command=new SqlCommand(sql,connection);
        command.Parameters.Add("@StudentNumber",SqlDbType.NVarChar,50).Value=studentNumber;
        await connection.OpenAsync(ct);
        await using var reader=await command.ExecuteReaderAsync(ct);
        // Returns null for an unknown number and also when the account or the student is inactive.
        if(!await reader.ReadAsync(ct))return null;
        return (reader.GetString(0),reader.GetBoolean(1),MapProfile(reader,2));
    }
    /// <summary>
    /// Runs the login query and drops the hash and flag.
    /// </summary>
    public async Task<StudentPortalProfileDto?> GetProfileAsync(string studentNumber,CancellationToken ct=default)=>(await GetLoginAsync(studentNumber,ct))?.Profile;
    /// <summary>
    /// SQL error 50001 is raised when no active student exists. Otherwise MERGE creates the account
    /// or reactivates it, replacing the hash and forcing a password change either way.
    /// </summary>
    public async Task ProvisionAsync(string studentNumber,string passwordHash,CancellationToken ct=default)=>await ExecutePasswordCommandAsync(@"IF NOT EXISTS (SELECT 1 FROM dbo.asst_StudentMaster WHERE StudentNumber = @StudentNumber AND Status = 'ACTIVE')
    THROW 50001, 'An active student with this number was not found.', 1;
MERGE dbo.StudentPortalAccount AS target
USING (SELECT @StudentNumber AS StudentNumber) AS source ON target.StudentNumber = source.StudentNumber
WHEN MATCHED THEN UPDATE SET PasswordHash = @PasswordHash, Status = 'ACTIVE', MustChangePassword = 1, ModifiedDate = SYSUTCDATETIME()
WHEN NOT MATCHED THEN INSERT (StudentNumber, PasswordHash, Status, MustChangePassword, CreatedDate, ModifiedDate)
    VALUES (@StudentNumber, @PasswordHash, 'ACTIVE', 1, SYSUTCDATETIME(), SYSUTCDATETIME());",studentNumber,passwordHash,ct);
    /// <summary>
    /// Clears the must-change flag. An inactive or missing account updates no rows and raises no
    /// error.
    /// </summary>
    public async Task UpdatePasswordAsync(string studentNumber,string passwordHash,CancellationToken ct=default)=>await ExecutePasswordCommandAsync("UPDATE dbo.StudentPortalAccount SET PasswordHash=@PasswordHash, MustChangePassword=0, ModifiedDate=SYSUTCDATETIME() WHERE StudentNumber=@StudentNumber AND Status='ACTIVE';",studentNumber,passwordHash,ct);
    private async Task ExecutePasswordCommandAsync(string sql,string studentNumber,string passwordHash,CancellationToken ct)
    {
        await using var connection=new SqlConnection(_connectionString);
        await using var command=new SqlCommand(sql,connection);
        command.Parameters.Add("@StudentNumber",SqlDbType.NVarChar,50).Value=studentNumber;
        command.Parameters.Add("@PasswordHash",SqlDbType.NVarChar,500).Value=passwordHash;
        await connection.OpenAsync(ct);
        await command.ExecuteNonQueryAsync(ct);
    }
    /// <summary>
    /// Name order is first, other, last, and blanks are skipped. For example, "Ann", NULL and "Ode"
    /// give "Ann Ode".
    /// </summary>
    private static StudentPortalProfileDto MapProfile(SqlDataReader reader,int offset)=>new()
    {
        StudentId=reader.GetInt32(offset),StudentNumber=reader.GetString(offset+1),
        StudentName=string.Join(" ",new[]{Get(reader,offset+2),Get(reader,offset+4),Get(reader,offset+3)}.Where(x=>!string.IsNullOrWhiteSpace(x))),
        Gender=Get(reader,offset+5),House=Get(reader,offset+6),StudentTermId=GetInt(reader,offset+7),
        AcademicYear=Get(reader,offset+8),Term=Get(reader,offset+9),Class=Get(reader,offset+10),
        Stream=Get(reader,offset+11),Section=Get(reader,offset+12),Category=Get(reader,offset+13)
    };
    private static string? Get(SqlDataReader reader,int ordinal)=>reader.IsDBNull(ordinal)?null:reader.GetValue(ordinal).ToString();
    /// <summary>
    /// Returns 0 when the student has no active term, so the term id is never null.
    /// </summary>
    private static int GetInt(SqlDataReader reader,int ordinal)=>reader.IsDBNull(ordinal)?0:Convert.ToInt32(reader.GetValue(ordinal));
}
