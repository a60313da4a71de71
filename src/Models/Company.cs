/*
 * Plain data for the company tied to a site: name, contact name and email.
 */
namespace DrameNex.Models
{
    public class Company
    {
        public string CompanyName { get; set; }
        public string CompanyContactName { get; set; }
        public string CompanyEmail { get; set; }
    }
}
