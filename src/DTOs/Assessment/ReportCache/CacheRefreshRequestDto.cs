/*
 * Request and result shapes for refreshing, inspecting, validating and clearing the report cache,
 * keyed by academic year, term, class and optionally stream or category. The filters are nullable
 * strings, so an omitted key binds as null rather than empty. The result and statistics classes
 * mix nullable and non-nullable dates, so an unset non-nullable date reads as DateTime.MinValue.
 */
using System;

namespace LanvoVik.DTOs.Assessment.ReportCache
{
/// <summary>
/// DTO for cache refresh requests
/// </summary>
public class CacheRefreshRequestDto
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    /// <summary>
    /// This flag is separate from the filters; nothing here stops it from being set together with
    /// them.
    /// </summary>
    public bool RefreshAll { get; set; }
}
/// <summary>
/// RefreshDate is not nullable, so a result built without setting it shows DateTime.MinValue.
/// DurationSeconds is a whole number, so sub-second runs read as 0.
/// </summary>
public class CacheRefreshResultDto
{
    public int RowsAffected { get; set; }
    public int DurationSeconds { get; set; }
    public string? Message { get; set; }
    public string? Status { get; set; }
    public DateTime RefreshDate { get; set; }
    
    // Debug properties
    public string? ExecutedQuery { get; set; }
    public string? QueryParameters { get; set; }
}


/// <summary>
/// CacheCreated can be null when no cache exists, but LastRefreshed cannot. An unset LastRefreshed
/// therefore reads as DateTime.MinValue.
/// </summary>
public class CacheStatisticsDto
{
    public int StudentCount { get; set; }
    public int TotalRows { get; set; }
    public int ClassCombinations { get; set; }
    public int CacheAgeMinutes { get; set; }
    public DateTime? CacheCreated { get; set; }
    public DateTime LastRefreshed { get; set; }
    public bool IsCacheReady { get; set; }
}

public class CacheSummaryDto
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
    public int StudentCount { get; set; }
    public int SubjectRecords { get; set; }
    public DateTime CacheDate { get; set; }
    public int CacheAgeMinutes { get; set; }
}

public class CacheValidationDto
{
    public bool IsValid { get; set; }
    public int StudentCount { get; set; }
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
}

/// <summary>
/// Every key is nullable, so a request may name as few or as many levels as the handling code
/// accepts.
/// </summary>
public class CacheClearRequestDto
{
    public string? AcademicYear { get; set; }
    public string? Term { get; set; }
    public string? Class { get; set; }
    public string? Stream { get; set; }
}
/// <summary>
/// The category and stream refresh requests require year, term and class; Category and Stream are
/// optional and bind as null when left out.
/// </summary>
public class CacheRefreshWithCategoryRequestDto
{
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
    public string? Category { get; set; }
}

public class CacheRefreshWithStreamRequestDto
{
    public string AcademicYear { get; set; }
    public string Term { get; set; }
    public string Class { get; set; }
    public string? Stream { get; set; }
}
}
