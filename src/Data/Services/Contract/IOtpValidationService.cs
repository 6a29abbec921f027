/*
 * Declares storing OTP records, fetching them by entity id and deleting them by int id.
 */
using Models;
using Models.DB;
using Models.Dto;

namespace Data.Services.Contract;
public interface IOtpValidationService
{
    Task<bool> Add(OTPValidation model);
    Task<OTPValidation> GetEntityOTP(string entityId);
    Task<bool> Delete(int id);
}
