/*
 * Stored as a byte; 0 has no named member, so matches neither.
 */
namespace BackgroundProcessor
{
    // POHeader.Status values
    public enum eVendorPOStatus : byte
    {
        POUploaded = 1,
        POAbandoned = 2
    }
}
