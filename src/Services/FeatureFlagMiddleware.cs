using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Filters;

namespace LanvoVik.Services;

/// <summary>
/// Marks a controller or action as requiring a feature flag
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class RequiresFeatureAttribute : Attribute
{
    public string FeatureKey { get; }
    public string? AlternativeFeature { get; }

    public RequiresFeatureAttribute(string featureKey, string? alternativeFeature = null)
    {
        FeatureKey = featureKey;
        AlternativeFeature = alternativeFeature;
    }
}

/// <summary>
/// Extension method to check a feature in a feature dictionary
/// </summary>
public static class FeatureFlagExtensions
{
    public static bool HasFeature(this IDictionary<string, bool> features, string featureKey)
    {
        // A key that is missing from the dictionary counts as disabled, the same as a stored
        // false.
        return features.TryGetValue(featureKey, out var enabled) && enabled;
    }
}
