/*
 * Reads and writes assessment subjects through the EF Core context, looking them up by id, code or
 * class name. Create, update and delete each save at once and log the result, so callers commit
 * nothing themselves. Updates change the name through the change tracker but change the code with
 * a direct database update.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment;

public class SubjectRepository : ISubjectRepository
{
    private readonly SchoolDbContext _context;
    private readonly ILogger<SubjectRepository> _logger;

    public SubjectRepository(SchoolDbContext context, ILogger<SubjectRepository> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<IEnumerable<AsstSubject>> GetAllSubjectsAsync()
    {
        return await _context.AsstSubjects
            .OrderBy(s => s.SubjectName)
            .ToListAsync();
    }

    public async Task<AsstSubject?> GetSubjectByIdAsync(int subjectId)
    {
        // FindAsync returns an already tracked row without a query, otherwise loads it; the result
        // is null when the id is absent.
        return await _context.AsstSubjects.FindAsync(subjectId);
    }

    public async Task<AsstSubject?> GetSubjectByCodeAsync(string subjectCode)
    {
        // Null when no row has this code; the comparison runs in SQL, so the database collation
        // decides case matching.
        return await _context.AsstSubjects
            .FirstOrDefaultAsync(s => s.SubjectCode == subjectCode);
    }

    public async Task<AsstSubject> CreateSubjectAsync(AsstSubject subject)
    {
        _context.AsstSubjects.Add(subject);
        await _context.SaveChangesAsync();
        _logger.LogInformation("Created subject {SubjectCode}", subject.SubjectCode);
        return subject;
    }

    public async Task<AsstSubject?> UpdateSubjectAsync(int subjectId, AsstSubject subject)
    {
        var existingSubject = await _context.AsstSubjects.FindAsync(subjectId);
        // Null, not an exception, tells the caller the id was not found.
        if (existingSubject == null) return null;

        existingSubject.SubjectName = subject.SubjectName;

        // Saves the name first, since ExecuteUpdateAsync below runs straight against the database
        // and ignores tracked changes.
        await _context.SaveChangesAsync();
        // SubjectCode is the principal key of the class-subject and paper links, which EF cannot
        // change on a tracked row, so the code is changed in the database (the links follow it by
        // ON UPDATE CASCADE) and the tracked row is let go.
        await _context.AsstSubjects.Where(s => s.SubjectId == subjectId)
            .ExecuteUpdateAsync(u => u.SetProperty(s => s.SubjectCode, subject.SubjectCode));
        _context.Entry(existingSubject).State = EntityState.Detached;
        // Set only after detaching, so the returned object shows the new code without the context
        // tracking a key change.
        existingSubject.SubjectCode = subject.SubjectCode;
        _logger.LogInformation("Updated subject {SubjectId}", subjectId);
        return existingSubject;
    }

    public async Task<bool> DeleteSubjectAsync(int subjectId)
    {
        var subject = await _context.AsstSubjects.FindAsync(subjectId);
        // False means no row had this id and nothing is removed.
        if (subject == null) return false;

        _context.AsstSubjects.Remove(subject);
        await _context.SaveChangesAsync();
        _logger.LogInformation("Deleted subject {SubjectId}", subjectId);
        return true;
    }

    public async Task<IEnumerable<AsstSubject>> GetCompulsorySubjectsAsync()
    {
        return await _context.AsstSubjects
            .OrderBy(s => s.SubjectName)
            .ToListAsync();
    }

    public async Task<IEnumerable<AsstSubject>> GetOptionalSubjectsAsync()
    {
        return await _context.AsstSubjects
            .OrderBy(s => s.SubjectName)
            .ToListAsync();
    }

    public async Task<IEnumerable<AsstSubject>> GetSubjectsByClassAsync(string className)
    {
        var classSubjects = await _context.AsstClassSubjects
            .Where(cs => cs.Class == className)
            .Include(cs => cs.Subject)
            .ToListAsync();

        // Subjects come from the included navigation; rows whose subject did not load are dropped,
        // and an unknown class gives an empty sequence.
        return classSubjects
            .Select(cs => cs.Subject)
            .Where(s => s != null)!;
    }
}
