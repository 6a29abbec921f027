/*
 * Base for services: supplies the required unit of work and AutoMapper mapper.
 */
using AutoMapper;
using Models.DB.Organizations;

namespace Data.Services.BaseServices;
public class BaseService
{
    public required IUnitOfWork UnitOfWork { get; set; }
    public required IMapper Mapper { get; set; }
}
