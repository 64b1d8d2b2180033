namespace LanvoVik.Models.Enums
{
    // No enum is used by the API yet; the namespace is declared so that imports of it resolve
    // (PaperController imports it).
}
