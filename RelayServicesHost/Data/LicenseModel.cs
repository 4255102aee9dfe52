/*
 * Form model for license registration: a key, customer and contact names, address, phone, email
 * and reseller, checked through data annotations. Most text fields are required and capped at 255
 * characters. The zip code allows 10 characters and the phone 15. Address2, Address3 and Reseller
 * are optional. The five trailing properties carry no attributes, so validation accepts any value
 * for them.
 */
using System.ComponentModel.DataAnnotations;

namespace RelayServicesHost.Data
{

  public class LicenseModel
  {
    [Required]
    [StringLength(255, ErrorMessage = "License key is too long.")]
    public string Key { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "Customer Name is too long.")]
    public string CustName { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "Contact Name is too long.")]
    public string ContactName { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "Address 1 is too long.")]
    public string Address1 { get; set; }

    /// <summary>
    /// Not required, so null passes; a non-null value over 255 characters still fails with the
    /// message given.
    /// </summary>
    [StringLength(255, ErrorMessage = "Address 2 is too long.")]
    public string Address2 { get; set; }

    [StringLength(255, ErrorMessage = "Address 3 is too long.")]
    public string Address3 { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "City is too long.")]
    public string City { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "State/Province is too long.")]
    public string State { get; set; }

    /// <summary>
    /// StringLength counts characters, so a 10-character postal code passes and an 11-character one
    /// fails.
    /// </summary>
    [Required]
    [StringLength(10, ErrorMessage = "Zip/Postal Code is too long.")]
    public string ZipCode { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "Country is too long.")]
    public string Country { get; set; }

    [Required]
    [StringLength(15, ErrorMessage = "Phone is too long.")]
    public string Phone { get; set; }

    [Required]
    [StringLength(255, ErrorMessage = "Email is too long.")]
    public string Email { get; set; }

    [StringLength(255, ErrorMessage = "Reseller is too long.")]
    public string Reseller { get; set; }

    public string CXVer { get; set; }

    public string CXProd { get; set; }

    public string VTVer { get; set; }

    public string VTProd { get; set; }

    public string SimultaneousCalls { get; set; }
  }
}
