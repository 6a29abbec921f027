/*
 * Stores, finds and removes one-time-password records through the UnitOfWork.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Microsoft.EntityFrameworkCore;
using Models.DB;

namespace Data.Services.Implementation
{
    public class OtpValidationService : BaseService, IOtpValidationService
    {
        public async Task<bool> Add(OTPValidation model)
        {
            UnitOfWork.OTPValidation.Add(model);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<OTPValidation> GetEntityOTP(string entityId)
        {
            // Matches records whose Data equals entityId and whose Type is the UserEntity
            // validation type; records of other types with the same Data are ignored.
            return await UnitOfWork.OTPValidation.Get(x => x.Data.Equals(entityId) && x.Type == (int)Data.Utility.Constants.OTPValidationTypes.UserEntity);

        }
        public async Task<bool> Delete(int id)
        {
            // Deletes by primary key: one load, then one save.
            var data = await UnitOfWork.OTPValidation.Get(id);
            UnitOfWork.OTPValidation.Delete(data);
            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
