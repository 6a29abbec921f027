using AutoMapper;
using Data.Helpers;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Database;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Users;
using Models.VM;

namespace Data.Services.Implementation
{
    public class EntityService : BaseService, IEntityService
    {

        async Task<(bool isSuccessfull, long entityId)> IEntityService.SaveEntityFromUser(
            string userId, string? entityId, EntityVM vm, string entityAddresses)
        {
            try
            {
                #region Validations
                if (string.IsNullOrWhiteSpace(userId))
                    throw new ArgumentNullException(nameof(userId));

                if (vm == null)
                    throw new ArgumentNullException(nameof(vm));

                // Validate Entity
                if (vm.Branch != "یزد")
                    throw new BusinessLogicException("شما با روال های نرمال نمی توانید دفتر مجازی ایجاد کنید.");

                var totalPercentage = vm.PercentForAdvertise +
                    vm.PercentForPrice +
                    vm.PercentForTimingOnline +
                    vm.PercentForTimingBank +
                    vm.PercentForOnline;

                if (totalPercentage != 100)
                    throw new BusinessLogicException("مجموع درصد های اختصاصی شده به پروفسور و دفتر می بایست 100 باشد.");

                await VCUtils.ExceptOnStagingAsync(DataContext!);
                if (await DataContext!.UserEntityCode!.AnyAsync(x => x.Code == vm.Code && x.UserId != userId))
                    throw new BusinessLogicException("کد وارد شده متعلق به شخص دیگری می باشد.");

                await VCUtils.ExceptOnStagingAsync(DataContext!);
                if (await DataContext.UserEntity!.AnyAsync(x => x.Code == vm.Code && x.Id != entityId))
                    throw new BusinessLogicException("کد صنف قبلا استفاده شده است.");
                #endregion

                #region Add/Update UserEntity
                UserEntity? entity = null;

                if (!string.IsNullOrWhiteSpace(entityId) &&
                    entityId != "undefined")
                {
                    entity = await DataContext!.UserEntity!.FirstOrDefaultAsync(x => x.UserId == userId);
                }

                bool isNew = entity == null;

                if (entity == null)
                    entity = new UserEntity()
                    {
                        Code = vm.Code,
                        UserId = userId,
                        AddeDateTime = DateTime.Now.ConvertToFirstDateTime(),
                    };

                entity.Name = vm.Name;
                entity.Branch = vm.Branch;
                entity.DevelopmentVersion = vm.DevelopmentVersion;
                entity.UrlConnectionKey = vm.UrlConnectionKey;
                entity.RelatedMembershipId = vm.RelatedMembershipId;
                entity.MessageForSuccessfulRequest = vm.MessageForSuccessfulRequest;
                entity.PercentForAdvertise = (Double)vm.PercentForAdvertise;
                entity.PercentForPrice = (Double)vm.PercentForPrice;
                entity.PercentForTimingOnline = (Double)vm.PercentForTimingOnline;
                entity.PercentForTimingBank = (Double)vm.PercentForTimingBank;
                entity.PercentForOnline = (Double)vm.PercentForOnline;
                entity.MessageForEditRequest = vm.MessageForEditRequest;
                entity.OrginationId = vm.CityId;
                entity.GuildCouncilId = vm.GuildCouncilId;

                if (isNew)
                    DataContext!.UserEntity!.Add(entity);
                else
                    DataContext!.UserEntity!.Update(entity);

                await DataContext.SaveChangesAsync();
                #endregion

                #region Process Addresses
                var addresses = await DataContext!.EntityAddress!
                    .Where(x => !x.Deleted && x.UserEntityId == entity!.Id)
                    .ToListAsync();

                var newAddress = new List<EntityAddress>();
                var newAddressSpecialty = new List<EntityAddressSpecialty>();
                foreach (var item in vm.Address!)
                {
                    var addressDetail = addresses!.FirstOrDefault(x => x.Id == item.Id);
                    if (item.Id < 0 || addressDetail == null)
                        newAddress.Add(new EntityAddress()
                        {
                            AddeDateTime = DateTime.Now.ConvertToFirstDateTime(),
                            Name = item.Name,
                            ShortDisplayAddress = item.ShortDisplayAddress,
                            PhoneNumbers = item.PhoneNumbers.Select(p => string.Format("{0}-{1}", p.Code, p.Number)).JoinStr(";"),
                            Description = item.Description,
                            Latitude = item.Latitude,
                            Longitude = item.Longitude,
                            HaveShowroom = item.HaveShowroom,
                            RoadId = item.RoadId,
                            MunicipalityZoneId = item.MunicipalityZoneId,
                            Website = item.Website,
                            BusinessHoursSaturday = item.BusinessHoursSaturday,
                            BusinessHoursSunday = item.BusinessHoursSunday,
                            BusinessHoursMonday = item.BusinessHoursMonday,
                            BusinessHoursTuesday = item.BusinessHoursTuesday,
                            BusinessHoursWednesday = item.BusinessHoursWednesday,
                            BusinessHoursThursday = item.BusinessHoursThursday,
                            BusinessHoursFriday = item.BusinessHoursFriday,
                            UserEntityId = entity!.Id,
                            AgentUserId = entity.UserId,
                        });
                    else
                    {
                        addressDetail.Name = item.Name;
                        addressDetail.ShortDisplayAddress = item.ShortDisplayAddress;
                        addressDetail.PhoneNumbers = item.PhoneNumbers.Select(p => string.Format("{0}-{1}", p.Code, p.Number)).JoinStr(";");
                        addressDetail.Description = item.Description;
                        addressDetail.Latitude = item.Latitude;
                        addressDetail.Longitude = item.Longitude;
                        addressDetail.HaveShowroom = item.HaveShowroom;
                        addressDetail.RoadId = item.RoadId;
                        addressDetail.MunicipalityZoneId = item.MunicipalityZoneId;
                        addressDetail.Website = item.Website;
                        addressDetail.BusinessHoursSaturday = item.BusinessHoursSaturday;
                        addressDetail.BusinessHoursSunday = item.BusinessHoursSunday;
                        addressDetail.BusinessHoursMonday = item.BusinessHoursMonday;
                        addressDetail.BusinessHoursTuesday = item.BusinessHoursTuesday;
                        addressDetail.BusinessHoursWednesday = item.BusinessHoursWednesday;
                        addressDetail.BusinessHoursThursday = item.BusinessHoursThursday;
                        addressDetail.BusinessHoursFriday = item.BusinessHoursFriday;

                        DataContext!.EntityAddress!.Update(addressDetail);
                    }
                }
                if (newAddress.Count > 0)
                    DataContext!.EntityAddress!.AddRange(newAddress);
                await DataContext.SaveChangesAsync();
                #endregion

                #region JSON

                var entityAddressList = JsonHelper.Deserializing<List<SPEntityAddressSpecialtyVM>>(entityAddresses);

                var savedEntityAddresses = await DataContext.SPLinkedEntityAddress!
                    .Where(x => !x.Deleted && x.UserEntityId == entity!.Id)
                    .ToListAsync();

                var savedEntityAddressSpecialties = await DataContext.SPLinkedEntityAddressSpecialty!
                    .Where(x => !x.Deleted && x.UserEntityId == entity!.Id)
                    .ToListAsync();

                if (savedEntityAddresses?.Any() == true)
                    DataContext.SPLinkedEntityAddress!.RemoveRange(savedEntityAddresses);

                if (savedEntityAddressSpecialties?.Any() == true)
                    DataContext.SPLinkedEntityAddressSpecialty!.RemoveRange(savedEntityAddressSpecialties);

                var newEntityAddresses = new List<SPLinkedEntityAddress>();
                var newEntityAddressSpecialties = new List<SPLinkedEntityAddressSpecialty>();

                Int16 headerTag = 1;
                var leadTag = EntityService.LinkConstants.Tags
                    .First(x => x.Code == Models.Constants.Enums.OF_AddressTagCode.Lead)
                    .Id;

                foreach (var item in entityAddressList!)
                {
                    newEntityAddresses.Add(new SPLinkedEntityAddress()
                    {
                        AddeDateTime = DateTime.Now.ConvertToFirstDateTime(),
                        EntityAddressId = item.AddressId,
                        UserEntityId = entity!.Id,
                        AgentUserId = entity.UserId,
                        Id_OF_AddressTag = item.Tag == leadTag ? leadTag : headerTag++,
                    });

                    foreach (var sep in item.SpecialtyArray!)
                    {
                        newEntityAddressSpecialties.Add(new SPLinkedEntityAddressSpecialty()
                        {
                            AddeDateTime = DateTime.Now.ConvertToFirstDateTime(),
                            EntityAddressId = item.AddressId,
                            UserEntityId = entity!.Id,
                            AgentUserId = entity.UserId,
                            EntitySpecialtyId = sep.Id
                        });
                    }
                }

                if (newEntityAddresses.Count > 0)
                    DataContext.SPLinkedEntityAddress!.AddRange(newEntityAddresses);

                if (newEntityAddressSpecialties.Count > 0)
                    DataContext.SPLinkedEntityAddressSpecialty!.AddRange(newEntityAddressSpecialties);

                await DataContext.SaveChangesAsync();
                #endregion

                return (true, entity!.Id);
            }
            catch (Exception e)
            {
                return (false, 0);
            }
        }

        async Task<SearchPage> IEntityService.EntitySearchWithAdvancedQueryableJson(string? userId, EntityListInputSP input)
        {
            int result = 0;

            input.EntitySearchString = input.EntitySearchString?.Trim();
            if (int.TryParse(input.EntitySearchString, out result))
            {
                if (result > 0) input.EntityCode = result;
                input.EntitySearchString = null;
                input.EntityPageList!.CurrentPage = 1;
            }

            if (!string.IsNullOrWhiteSpace(input.EntitySearchString))
            {
                input.EntitySearchString = input!.EntitySearchString!.Split(' ')
                    .Select(s => s.Trim()).Distinct().JoinStr("&");
            }

            _utility.CharactersCorrectiveConvert(ref input.EntitySearchString);

            return await new EntityMapper(DataContext, _utility, HelperConstants)
                .EntitySearchWithAdvancedQueryableJson(userId, input);
        }
    }
}
