/*
 * Reads and writes subject papers and their components through the one SchoolDbContext, saving at
 * the end of each create, update or delete. SaveChangesAsync also writes anything else the context
 * is tracking at that moment. Paper queries load the component collection and sort by subject,
 * then paper order. Component queries load no parent and sort by paper, then component id. Creates
 * and updates stamp CreatedDate or ModifiedDate from local time, and a missing id gives null or
 * false rather than an exception.
 */
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.Models.Assessment;

namespace LanvoVik.Repositories.Assessment;

/// <summary>
/// EF implementation of IPaperRepository over asst_SubjectPaper and asst_PaperComponent. Papers are
/// read with their components; updates copy the incoming fields onto the stored row, because the
/// entity passed in carries no id.
/// </summary>
public class PaperRepository : IPaperRepository
{
    /// <summary>
    /// Every method works through this context, so the entities returned stay tracked by it until
    /// the context goes away.
    /// </summary>
    private readonly SchoolDbContext _context;

    public PaperRepository(SchoolDbContext context)
    {
        _context = context;
    }

    // ==================== Subject Papers ====================

    public async Task<IEnumerable<AsstSubjectPaper>> GetAllSubjectPapersAsync(CancellationToken cancellationToken = default)
    {
        // Components come with each paper, and sorting by SubjectCode then PaperOrder keeps one
        // subject's papers together in their set sequence.
        return await _context.AsstSubjectPapers
            .Include(p => p.PaperComponents)
            .OrderBy(p => p.SubjectCode)
            .ThenBy(p => p.PaperOrder)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Only subjectCode narrows the set: asst_SubjectPaper has no year, term, class or stream
    /// column, so those arguments are accepted and not applied.
    /// </summary>
    public async Task<IEnumerable<AsstSubjectPaper>> GetSubjectPapersAsync(
        string? academicYear = null,
        string? term = null,
        string? className = null,
        string? stream = null,
        string? subjectCode = null,
        CancellationToken cancellationToken = default)
    {
        // AsQueryable widens the Include result to IQueryable, so the optional Where below can be
        // assigned back to the same variable.
        var query = _context.AsstSubjectPapers
            .Include(p => p.PaperComponents)
            .AsQueryable();

        // A null, empty or whitespace subjectCode applies no filter; for example, " " returns
        // every paper.
        if (!string.IsNullOrWhiteSpace(subjectCode))
            query = query.Where(p => p.SubjectCode == subjectCode);

        return await query
            .OrderBy(p => p.SubjectCode)
            .ThenBy(p => p.PaperOrder)
            .ToListAsync(cancellationToken);
    }

    public async Task<AsstSubjectPaper?> GetSubjectPaperByIdAsync(int paperId, CancellationToken cancellationToken = default)
    {
        // Includes the components, which FindAsync would not do, so the paper comes back with its
        // list filled.
        return await _context.AsstSubjectPapers
            .Include(p => p.PaperComponents)
            .FirstOrDefaultAsync(p => p.PaperId == paperId, cancellationToken);
    }

    public async Task<AsstSubjectPaper> CreateSubjectPaperAsync(AsstSubjectPaper subjectPaper, CancellationToken cancellationToken = default)
    {
        // Overwrites any CreatedDate the caller set, using server local time rather than UTC.
        subjectPaper.CreatedDate = DateTime.Now;
        _context.AsstSubjectPapers.Add(subjectPaper);
        // Returns the same instance that was added; any key the store generates is filled in on it
        // by the save.
        await _context.SaveChangesAsync(cancellationToken);
        return subjectPaper;
    }

    /// <summary>
    /// Returns null when no paper has this id.
    /// </summary>
    public async Task<AsstSubjectPaper?> UpdateSubjectPaperAsync(int paperId, AsstSubjectPaper subjectPaper, CancellationToken cancellationToken = default)
    {
        // Components are loaded even though the update leaves them alone, so the returned paper
        // carries them.
        var existing = await _context.AsstSubjectPapers
            .Include(p => p.PaperComponents)
            .FirstOrDefaultAsync(p => p.PaperId == paperId, cancellationToken);
        if (existing == null) return null;

        // Only these five fields are copied; the incoming PaperId, CreatedDate and PaperComponents
        // are ignored.
        existing.SubjectCode = subjectPaper.SubjectCode;
        existing.PaperName = subjectPaper.PaperName;
        existing.PaperOrder = subjectPaper.PaperOrder;
        existing.IsActive = subjectPaper.IsActive;
        existing.Username = subjectPaper.Username;
        existing.ModifiedDate = DateTime.Now;

        await _context.SaveChangesAsync(cancellationToken);
        return existing;
    }

    /// <summary>
    /// The paper's components go with it through the cascade on asst_PaperComponent.PaperId.
    /// </summary>
    public async Task<bool> DeleteSubjectPaperAsync(int paperId, CancellationToken cancellationToken = default)
    {
        // FindAsync checks entities the context already tracks before querying, and it loads no
        // components.
        var paper = await _context.AsstSubjectPapers.FindAsync(new object[] { paperId }, cancellationToken);
        if (paper == null) return false;

        _context.AsstSubjectPapers.Remove(paper);
        await _context.SaveChangesAsync(cancellationToken);
        // False means only that no paper had this id; a failing save throws instead.
        return true;
    }

    // ==================== Paper Components ====================

    public async Task<IEnumerable<AsstPaperComponent>> GetAllPaperComponentsAsync(CancellationToken cancellationToken = default)
    {
        // No Include, so each component's SubjectPaper stays unloaded in this list.
        return await _context.AsstPaperComponents
            .OrderBy(c => c.PaperId)
            .ThenBy(c => c.ComponentId)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// paperId filters on the component's paper, subjectCode on that paper's subject; a null or
    /// blank filter is not applied.
    /// </summary>
    public async Task<IEnumerable<AsstPaperComponent>> GetPaperComponentsAsync(
        int? paperId = null,
        string? subjectCode = null,
        CancellationToken cancellationToken = default)
    {
        // Starts untracked-by-filter, with each optional condition added onto the same query.
        var query = _context.AsstPaperComponents.AsQueryable();

        // HasValue rather than a positive check, so paperId 0 still filters and matches only
        // components stored with PaperId 0.
        if (paperId.HasValue)
            query = query.Where(c => c.PaperId == paperId.Value);

        // Translated into a join on the paper, so components without a paper drop out whenever
        // this filter is used.
        if (!string.IsNullOrWhiteSpace(subjectCode))
            query = query.Where(c => c.SubjectPaper != null && c.SubjectPaper.SubjectCode == subjectCode);

        // Same order as the unfiltered list; for example, all of paper 3's components by
        // ComponentId come before paper 4's.
        return await query
            .OrderBy(c => c.PaperId)
            .ThenBy(c => c.ComponentId)
            .ToListAsync(cancellationToken);
    }

    public async Task<AsstPaperComponent?> GetPaperComponentByIdAsync(int componentId, CancellationToken cancellationToken = default)
    {
        // Returns the tracked component if one is cached; otherwise it queries by key, with no
        // navigation loaded.
        return await _context.AsstPaperComponents.FindAsync(new object[] { componentId }, cancellationToken);
    }

    public async Task<AsstPaperComponent> CreatePaperComponentAsync(AsstPaperComponent paperComponent, CancellationToken cancellationToken = default)
    {
        // As with papers, the caller's CreatedDate is replaced with local time.
        paperComponent.CreatedDate = DateTime.Now;
        _context.AsstPaperComponents.Add(paperComponent);
        await _context.SaveChangesAsync(cancellationToken);
        return paperComponent;
    }

    /// <summary>
    /// Returns null when no component has this id.
    /// </summary>
    public async Task<AsstPaperComponent?> UpdatePaperComponentAsync(int componentId, AsstPaperComponent paperComponent, CancellationToken cancellationToken = default)
    {
        var existing = await _context.AsstPaperComponents.FindAsync(new object[] { componentId }, cancellationToken);
        if (existing == null) return null;

        // Copying PaperId lets an update move a component to another paper; the target paper is
        // not looked up here.
        existing.PaperId = paperComponent.PaperId;
        existing.ComponentCode = paperComponent.ComponentCode;
        existing.MaxScore = paperComponent.MaxScore;
        existing.IsActive = paperComponent.IsActive;
        existing.Username = paperComponent.Username;
        existing.ModifiedDate = DateTime.Now;

        await _context.SaveChangesAsync(cancellationToken);
        return existing;
    }

    public async Task<bool> DeletePaperComponentAsync(int componentId, CancellationToken cancellationToken = default)
    {
        var component = await _context.AsstPaperComponents.FindAsync(new object[] { componentId }, cancellationToken);
        // A missing component gives false without touching the database further.
        if (component == null) return false;

        _context.AsstPaperComponents.Remove(component);
        await _context.SaveChangesAsync(cancellationToken);
        return true;
    }
}
