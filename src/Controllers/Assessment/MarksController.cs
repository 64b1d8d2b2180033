/*
 * Exposes api/Marks endpoints that pass request bodies straight to IMarksService: a bulk upsert of
 * marks and two grid loaders. No input checks happen here. Unlike the other assessment
 * controllers, results are not wrapped in ApiResponseDTO.
 */
using Microsoft.AspNetCore.Mvc;
using LanvoVik.DTOs.Assessment;
using LanvoVik.Services.Assessment;

namespace LanvoVik.Controllers.Assessment
{
    [ApiController]
    [Route("api/[controller]")]
    public class MarksController : ControllerBase
    {
        private readonly IMarksService _marksService;

        public MarksController(IMarksService marksService)
        {
            _marksService = marksService;
        }

        [HttpPost("bulk")]
        public async Task<IActionResult> Bulk([FromBody] MarkInputDTO dto)
        {
            // A false result from the service is reported as a 400 with the plain-text body "No
            // data supplied."; true gives an empty 200.
            var success = await _marksService.UpsertMarksAsync(dto);
            if (!success)
            {
                return BadRequest("No data supplied.");
            }

            return Ok();
        }

        [HttpPost("load-grid")]
        public async Task<ActionResult<List<StudentMarkGridRowApi>>> LoadGrid([FromBody] LoadStudentMarksRequestApi request)
        {
            var result = await _marksService.LoadStudentMarksGridAsync(request);
            return Ok(result);
        }

        /// <summary>
        /// Both loaders use POST with a body and return the same row type.
        /// </summary>
        [HttpPost("mark-entry")]
        public async Task<ActionResult<List<StudentMarkGridRowApi>>> LoadSubjectsForMarkEntry([FromBody] MarkEntryRequestApi request)
        {
            var result = await _marksService.LoadSubjectsForMarkEntryAsync(request);
            return Ok(result);
        }
    }
}
