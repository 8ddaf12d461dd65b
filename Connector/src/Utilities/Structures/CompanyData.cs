/*
 * A company record with its id, name and licence count.
 */
namespace Utilities.Structures
{
    public class CompanyData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int LicenseCount { get; set; }
    }
}
