/*
 * Carries an uploaded profile photo as an IFormFile.
 */
using Microsoft.AspNetCore.Http;

namespace Models.VM;

public class ProfileImgVM
{
    public IFormFile Photo { get; set; }
}
