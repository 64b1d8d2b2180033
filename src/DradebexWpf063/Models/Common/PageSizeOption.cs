/*
 * Pairs an integer Value with its display Text, which defaults to empty.
 */
namespace DradebexWpf063.Models.Common;

public class PageSizeOption
{
    public int Value { get; set; }
    public string Text { get; set; } = "";
}
