/*
 * Declares surveys in two regions. The admin region works on survey definitions keyed by a long id
 * and a tenant Guid, and the customer region covers survey submissions, listings and KPIs.
 * AddDefaultSurveyQuestions sits outside both regions and takes only a tenant id. Return types are
 * written with their full namespace, which ties them to Models.Dto.Surveys even though Models.VM
 * is imported.
 */
using Models;
using Models.DB;
using Models.Dto.Surveys;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface ISurveyService
    {
        #region Admin Dashboard
        Task<long> Add(SurveyDto dto, Guid tenantId);
        Task<bool> Update(long Id, SurveyDto dto, Guid tenantId);
        Task<bool> Delete(long id, Guid tenantId);
        Task<Models.Dto.Surveys.SurveyVM> Get(long id, Guid tenantId, string timezone);
        /// <summary>
        /// The token is an untyped object and surveyType is a plain int, while the SurveyType enum
        /// defines only 1 and 2.
        /// </summary>
        Task<List<Models.Dto.Surveys.SurveyVM>> GetAll(int surveyType, object token, string timezone);
        #endregion

        #region Customers Dashboard
        Task<long> AddCustomerSurvey(Models.VM.CustomerSurveyVM dto);
        Task<SearchPage> GetCustomerSurveys(Guid? TenantId, SearchPage search, string Timezone);
        Task<SearchPage> GetSurveysByCustomer(Guid customerId, int surveyType, SearchPage search, string Timezone);
        Task<CustomerSurveyDto> GetCustomerSurvey(long? customerSurveyId, string Timezone);
        Task<CustomerSurveyKPIsDto> GetCustomerSurveyKPIs(Guid TenantId);
        #endregion
        Task AddDefaultSurveyQuestions(Guid tenantId);
    }
}
