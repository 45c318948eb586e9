/*
 * One switch per section to include in the generated PDFs, plus one for single-document output.
 * All are required and init-only, so each must be set in the initializer and stays fixed
 * afterwards.
 */
namespace BeltaBex.Models.PdfProcessing;

public class PdfGenerationSettings
{
    public required bool ShouldPrintFirstPage { get; init; }
    public required bool ShouldPrintCerfa { get; init; }
    public required bool ShouldPrintDp1 { get; init; }
    public required bool ShouldPrintDp2 { get; init; }
    public required bool ShouldPrintDp3 { get; init; }
    public required bool ShouldPrintDp6 { get; init; }
    public required bool ShouldPrintDp7 { get; init; }
    public required bool ShouldPrintDp8 { get; init; }
    public required bool ShouldPrintDescriptiveNotice { get; init; }

    public required bool ShouldPrintSingleDocument { get; init; }
}
