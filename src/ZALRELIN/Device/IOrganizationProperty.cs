/*
 * Declares a contact's organization entry: company, department, job, title, symbol, company
 * pronunciation and office location, all settable strings.
 */
namespace ZALRELIN.Device
{
    public interface IOrganizationProperty : INamedProperty, IContactProperty
    {        
        string Company { get; set; }
        string Department { get; set; }
        string Job { get; set; }
        string Title { get; set; }
        string Symbol { get; set; }
        string CompanyPronunciation { get; set; }
        string OfficeLocation { get; set; }
    }
}
