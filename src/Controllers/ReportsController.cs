/*
 * Exposes endpoints for report comments, term setup dates, and student listings filtered by
 * academic year, term, class and an optional stream and category. Every action forwards its input
 * to the reports service and maps the outcome to HTTP. Invalid request bodies get a 400 with the
 * model state, a null from a single-item lookup gets a 404, and any exception gets a 500 with the
 * exception message. No logger is injected, so the 500 body is the only record of a failure at
 * this level.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.Services.Assessment;
using LanvoVik.DTOs.Assessment;

namespace LanvoVik.Controllers
{

    [ApiController]
    [Route("api/reports")]
    public class ReportsController : ControllerBase
    {
        /// <summary>
        /// The only dependency; the controller keeps no other state.
        /// </summary>
        private readonly IReportsService _service;

        public ReportsController(IReportsService service)
        {
            _service = service;
        }

        [HttpPost("comments/save")]
        public async Task<IActionResult> SaveReportComment([FromBody] SaveReportCommentDto comment)
        {
            // Runs before the try block, so validation failures return a 400 listing the field
            // errors and never reach the service.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await _service.SaveReportCommentAsync(comment);
                return Ok(new { message = "Report comment saved successfully" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// The filter object is bound from the query string, one query key per property. The
        /// service's result is returned as is.
        /// </summary>
        [HttpGet("comments")]
        public async Task<IActionResult> GetReportComments([FromQuery] GetReportCommentsDto filter)
        {
            try
            {
                var comments = await _service.GetReportCommentsAsync(filter);
                return Ok(comments);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        [HttpGet("comments/{commentId}")]
        public async Task<IActionResult> GetReportCommentById(int commentId)
        {
            try
            {
                var comment = await _service.GetReportCommentByIdAsync(commentId);
                
                // A null result is the only not-found signal. Any other value returns 200.
                if (comment == null)
                    return NotFound(new { message = "Comment not found" });
                
                return Ok(comment);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// The route id and the body are passed to the service separately. The body uses the same
        /// DTO as save, so the same validation rules apply.
        /// </summary>
        [HttpPut("comments/{commentId}")]
        public async Task<IActionResult> UpdateReportComment(int commentId, [FromBody] SaveReportCommentDto comment)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await _service.UpdateReportCommentAsync(commentId, comment);
                return Ok(new { message = "Report comment updated successfully" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// There is no not-found branch here. The action returns 200 whenever
        /// DeleteReportCommentAsync completes, and any exception becomes a 500.
        /// </summary>
        [HttpDelete("comments/{commentId}")]
        public async Task<IActionResult> DeleteReportComment(int commentId)
        {
            try
            {
                await _service.DeleteReportCommentAsync(commentId);
                return Ok(new { message = "Report comment deleted successfully" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        [HttpPost("term-setup/set-dates")]
        public async Task<IActionResult> SetTermDates([FromBody] SetTermDatesDto termDates)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                await _service.SetTermDatesAsync(termDates);
                return Ok(new { message = "Term dates set successfully" });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// Both values come from the path, as in term-setup/{academicYear}/{term}. A null setup
        /// from the service gives a 404.
        /// </summary>
        [HttpGet("term-setup/{academicYear}/{term}")]
        public async Task<IActionResult> GetTermSetup(string academicYear, string term)
        {
            try
            {
                var setup = await _service.GetTermSetupAsync(academicYear, term);
                
                if (setup == null)
                    return NotFound(new { message = "Term setup not found" });
                
                return Ok(setup);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        /// <summary>
        /// academicYear is optional; when it is left out, null is passed to GetAllTermSetupsAsync.
        /// </summary>
        [HttpGet("term-setup")]
        public async Task<IActionResult> GetAllTermSetups([FromQuery] string? academicYear = null)
        {
            try
            {
                var setups = await _service.GetAllTermSetupsAsync(academicYear);
                return Ok(setups);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        [HttpGet("student-info")]
        public async Task<IActionResult> GetStudentInfo(
            [FromQuery] string academicYear,
            [FromQuery] string term,
            [FromQuery] string @class,
            [FromQuery] string? stream = null,
            [FromQuery] string? category = null)
        {
            try
            {
                var students = await _service.GetStudentInfoAsync(academicYear, term, @class, stream, category);
                return Ok(students);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }
    }
}
