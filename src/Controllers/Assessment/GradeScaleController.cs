/*
 * Provides create, read, update and delete endpoints under api/GradeScale for the AsstGradeScales
 * table, working on SchoolDbContext directly rather than through a service. Create and update
 * apply the same checks (non-null payload, MinMark not above MaxMark) and the same normalization
 * (grade trimmed and uppercased, remark trimmed). Every response goes through MapToDto, which
 * turns null columns into defaults. Each write is saved at once with SaveChangesAsync within the
 * request.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using LanvoVik.Data;
using LanvoVik.DTOs.Assessment;
using LanvoVik.DTOs.Common;
using LanvoVik.Models.Assessment;

namespace LanvoVik.Controllers.Assessment
{
    [ApiController]
    [Route("api/[controller]")]
    public class GradeScaleController : ControllerBase
    {
        private readonly SchoolDbContext _context;

        public GradeScaleController(SchoolDbContext context)
        {
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<ApiResponseDTO<IEnumerable<GradeScaleDTO>>>> GetAll()
        {
            // Rows come back in ascending MinMark order and are mapped in memory after loading.
            var items = await _context.AsstGradeScales
                .OrderBy(x => x.MinMark)
                .ToListAsync();

            var result = items.Select(MapToDto).ToList();

            return Ok(ApiResponseDTO<IEnumerable<GradeScaleDTO>>.Ok(result));
        }

        [HttpGet("{id:int}")]
        public async Task<ActionResult<ApiResponseDTO<GradeScaleDTO>>> GetById(int id)
        {
            // FindAsync looks up by primary key and may return an already tracked entity without
            // querying.
            var item = await _context.AsstGradeScales.FindAsync(id);
            if (item == null)
            {
                return NotFound(ApiResponseDTO<GradeScaleDTO>.NotFound("Grade scale not found"));
            }

            return Ok(ApiResponseDTO<GradeScaleDTO>.Ok(MapToDto(item)));
        }

        [HttpPost]
        public async Task<ActionResult<ApiResponseDTO<GradeScaleDTO>>> Create([FromBody] GradeScaleCreateDTO dto)
        {
            if (dto == null)
            {
                return BadRequest(ApiResponseDTO<GradeScaleDTO>.Fail("Invalid payload"));
            }

            // Only this row's own bounds are checked, so equal bounds such as 50..50 pass while
            // 60..50 is rejected.
            if (dto.MinMark > dto.MaxMark)
            {
                return BadRequest(ApiResponseDTO<GradeScaleDTO>.Fail("MinMark cannot be greater than MaxMark"));
            }

            // The grade is stored normalized, e.g. " b+ " becomes "B+".
            var entity = new AsstGradeScale
            {
                MinMark = dto.MinMark,
                MaxMark = dto.MaxMark,
                Grade = dto.Grade.Trim().ToUpperInvariant(),
                Remark = dto.Remark.Trim(),
                IsActive = dto.IsActive
            };

            _context.AsstGradeScales.Add(entity);
            await _context.SaveChangesAsync();

            var result = MapToDto(entity);

            // The Location header points at GetById using the entity's id as read after saving.
            return CreatedAtAction(
                nameof(GetById),
                new { id = entity.GradeId },
                ApiResponseDTO<GradeScaleDTO>.Ok(result, "Grade scale created successfully")
            );
        }

        [HttpPut("{id:int}")]
        public async Task<ActionResult<ApiResponseDTO<GradeScaleDTO>>> Update(int id, [FromBody] GradeScaleCreateDTO dto)
        {
            if (dto == null)
            {
                return BadRequest(ApiResponseDTO<GradeScaleDTO>.Fail("Invalid payload"));
            }

            // Validation runs before the lookup, so a bad payload gets 400 even for an id that
            // does not exist.
            if (dto.MinMark > dto.MaxMark)
            {
                return BadRequest(ApiResponseDTO<GradeScaleDTO>.Fail("MinMark cannot be greater than MaxMark"));
            }

            var entity = await _context.AsstGradeScales.FindAsync(id);
            if (entity == null)
            {
                return NotFound(ApiResponseDTO<GradeScaleDTO>.NotFound("Grade scale not found"));
            }

            // The entity is tracked since FindAsync loaded it, so setting properties and saving
            // updates the row without an explicit Update call.
            entity.MinMark = dto.MinMark;
            entity.MaxMark = dto.MaxMark;
            entity.Grade = dto.Grade.Trim().ToUpperInvariant();
            entity.Remark = dto.Remark.Trim();
            entity.IsActive = dto.IsActive;

            await _context.SaveChangesAsync();

            var result = MapToDto(entity);

            return Ok(ApiResponseDTO<GradeScaleDTO>.Ok(result, "Grade scale updated successfully"));
        }

        [HttpDelete("{id:int}")]
        public async Task<ActionResult<ApiResponseDTO<object>>> Delete(int id)
        {
            var entity = await _context.AsstGradeScales.FindAsync(id);
            if (entity == null)
            {
                return NotFound(ApiResponseDTO<object>.NotFound("Grade scale not found"));
            }

            // This is a hard delete, and the response echoes the requested id.
            _context.AsstGradeScales.Remove(entity);
            await _context.SaveChangesAsync();

            return Ok(ApiResponseDTO<object>.Ok(new { id }, "Grade scale deleted successfully"));
        }

        /// <summary>
        /// Null columns map to defaults: marks to 0, text to empty, and IsActive to true, so a row
        /// with no IsActive value is reported as active.
        /// </summary>
        private static GradeScaleDTO MapToDto(AsstGradeScale x)
        {
            return new GradeScaleDTO
            {
                GradeId = x.GradeId,
                MinMark = x.MinMark ?? 0,
                MaxMark = x.MaxMark ?? 0,
                Grade = x.Grade ?? string.Empty,
                Remark = x.Remark ?? string.Empty,
                IsActive = x.IsActive ?? true
            };
        }
    }
}
