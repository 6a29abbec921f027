/*
 * Manages tenant-scoped survey definitions and the answers customers submit, working through the
 * UnitOfWork repositories that BaseService exposes. Survey definitions are written in two saves:
 * the Survey row goes first so its generated Id can be copied onto each SurveyQuestion, and the
 * questions follow. Answer options are stored in AnswersJSON as a JSON string array, left empty
 * for Star and Textarea questions, and turned back into lists when surveys are read. Customer
 * submissions carry a URL-escaped encrypted token whose JSON payload supplies the tenant, customer
 * and user entity. Each answered question is kept as a JSON string, which TransformSurveyQuestions
 * parses back into a DTO. The listing methods fill in and return the caller's SearchPage.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Dto.Surveys;
using Models.DB;
using Models.DB.Surveys;
using Models.VM;
using System.Text.Json;


namespace Data.Services.Implementation
{
    /// <summary>
    /// Lookups of a definition by id also match TenantId, so an id that belongs to another tenant
    /// behaves exactly like an id that does not exist.
    /// </summary>
    public class SurveyService : BaseService, ISurveyService
    {
        /// <summary>
        /// Creates a survey with its questions and returns the new survey's Id. The first
        /// SaveChangesAsync has to run before the loop, because each question's SurveyId is copied
        /// from survey.Id, and this code relies on that save to fill the Id in.
        /// </summary>
        public async Task<long> Add(SurveyDto dto, Guid tenantId)
        {
            var survey = new Survey
            {
                Title = dto.Title,
                SurveyType = dto.SurveyType,
                TenantId = tenantId,
            };

            UnitOfWork.Survey.Add(survey);
            await UnitOfWork.SaveChangesAsync();
                        foreach (var question in dto.Questions)
            {
                // Star and Textarea questions store an empty string instead of options. Every
                // other type stores AnswerOptions serialized, so { "Yes", "No" } becomes
                // ["Yes","No"]. Get and GetAll turn the empty string back into an empty list.
                var surveyQuestion = new SurveyQuestion
                {
                    Question = question.Question,
                    QuestionType = question.QuestionType,
                    SurveyId = survey.Id,
                    AnswersJSON = (question.QuestionType == (int)SurveyQuestionType.Star || question.QuestionType == (int)SurveyQuestionType.Textarea )
                    ? "" 
                    : JsonSerializer.Serialize(question.AnswerOptions)
                };

                UnitOfWork.SurveyQuestion.Add(surveyQuestion);
            }
            // A single save commits every question added in the loop. If dto.Questions is empty,
            // the survey still exists but has no questions.
            await UnitOfWork.SaveChangesAsync();
            return survey.Id;
        }

        /// <summary>
        /// Returns false when no survey matches both id and tenant. The questions are loaded
        /// through Include so they can be removed and saved before the survey row is deleted. This
        /// way no question row is left pointing at a survey that has been removed. The return value
        /// is whatever the final SaveChangesAsync reports.
        /// </summary>
        public async Task<bool> Delete(long id, Guid tenantId)
        {
            var survey = await UnitOfWork.Survey.GetQueryable(x => x.Id == id && x.TenantId == tenantId).Include(x => x.Questions).FirstOrDefaultAsync();
            if (survey != null)
            {
                UnitOfWork.SurveyQuestion.DeleteRange(survey.Questions.ToArray());
                await UnitOfWork.SaveChangesAsync();
                UnitOfWork.Survey.Delete(survey);
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }

        /// <summary>
        /// A survey that is missing, or that belongs to another tenant, gives back a new empty
        /// SurveyVM instead of null.
        /// </summary>
        public async Task<SurveyVM> Get(long id, Guid tenantId, string timezone)
        {
            var survey = await UnitOfWork.Survey.GetQueryable(x => x.Id == id && x.TenantId == tenantId).Include(x => x.Questions).FirstOrDefaultAsync();
            if(survey is null)
            {
                return new SurveyVM();
            }
            // Created_at and Updated_at are converted from their stored values into the caller's
            // timezone, and Updated_at stays null if the survey was never updated. A null, empty
            // or whitespace AnswersJSON becomes an empty list, which matches how Add stores Star
            // and Textarea questions.
            var surveyVM = new SurveyVM
            {
                Id = survey.Id,
                Title = survey.Title,
                SurveyType = survey.SurveyType,
                Created_at =  TimeZoneConverter.ConvertToTimezone(survey.Created_at, timezone),
                Updated_at = survey.Updated_at.HasValue ? TimeZoneConverter.ConvertToTimezone(survey.Updated_at.Value, timezone) : null,
                Questions = survey.Questions.Select(q => new SurveyQuestionVM
                {
                    Id = q.Id,
                    Question = q.Question,
                    QuestionType = q.QuestionType,
                    AnswerOptions = string.IsNullOrWhiteSpace(q.AnswersJSON)
                                    ? new List<string>()
                                    : JsonSerializer.Deserialize<List<string>>(q.AnswersJSON)                }).ToList()
            };

            return surveyVM;
        }

        /// <summary>
        /// The token is either a tenant Guid, which is used as it is, or an escaped customer token
        /// string. In the second case the string is unescaped, decrypted and parsed as
        /// CustomerSurveyTokenVM, and its TenantId is used.
        /// </summary>
        public async Task<List<SurveyVM>> GetAll(int surveyType, object token, string timezone)
        {
            // This starting value never reaches the query. The Guid branch overwrites it, and the
            // string branch either overwrites it or throws.
            Guid tenantId = Guid.NewGuid();
            if (token is Guid tokenAsGuid)
            {
                tenantId = tokenAsGuid;
            }
            else
            {
                string decryptedToken = string.Empty;
                try
                {
                    // The (string) cast sits inside the try, so a token of any other type throws
                    // InvalidCastException. That exception, like any failure to unescape or
                    // decrypt, is caught and rethrown as "Invalid Token".
                    decryptedToken = EncryptionHelper.Decrypt(Uri.UnescapeDataString((string)token));
                }
                catch (Exception)
                {
                    throw new Exception("Invalid Token");
                }
                // Deserialization happens outside the try, so malformed JSON surfaces as a
                // JsonException and not as "Invalid Token". A payload of the literal null
                // deserializes to null and is caught by the check below.
                var tokenData = JsonSerializer.Deserialize<CustomerSurveyTokenVM>(decryptedToken);
                if (tokenData == null)
                {
                    throw new Exception("Invalid Token");
                }
                else
                {
                    tenantId = tokenData.TenantId;
                }
            }
            // The filter matches on both tenant and type, so passing the int value of
            // SurveyType.RMTSurvey returns only that tenant's RMTSurvey definitions, each with its
            // questions.
            var query = UnitOfWork.Survey.GetQueryable(x => x.TenantId.Equals(tenantId) && x.SurveyType.Equals(surveyType)).Include(x=> x.Questions).AsQueryable();
            if(query == null)
            {
                return new List<SurveyVM>();
            }
            var surveys = await query.ToListAsync();
            // The mapping is the same as in Get. Dates are shifted into the timezone, and a blank
            // AnswersJSON becomes an empty AnswerOptions list.
            return surveys.Select(survey => new SurveyVM
            {
                Id = survey.Id,
                Title = survey.Title,
                SurveyType = survey.SurveyType,
                Created_at = TimeZoneConverter.ConvertToTimezone(survey.Created_at, timezone),
                Updated_at = survey.Updated_at.HasValue ? TimeZoneConverter.ConvertToTimezone(survey.Updated_at.Value, timezone) : null,
                Questions = survey.Questions.Select(q => new SurveyQuestionVM
                {
                    Id = q.Id,
                    Question = q.Question,
                    QuestionType = q.QuestionType,
                    AnswerOptions = string.IsNullOrWhiteSpace(q.AnswersJSON)
                                    ? new List<string>()
                                    : JsonSerializer.Deserialize<List<string>>(q.AnswersJSON)
                }).ToList()
            }).ToList();
        }
        /// <summary>
        /// Returns false when no survey matches both Id and tenant. Questions are replaced as a
        /// whole: every stored question for the survey is marked for deletion, and dto.Questions
        /// are added as new rows, so question ids change on every update. All of these changes are
        /// committed by the single SaveChangesAsync at the end, and its result is returned.
        /// </summary>
        public async Task<bool> Update(long Id,SurveyDto dto, Guid tenantId)
        {
            var survey = await UnitOfWork.Survey.GetQueryable(x=>x.Id == Id && x.TenantId == tenantId).Include(x=>x.Questions).FirstOrDefaultAsync();
            if(survey is null)
            {
                return false;
            }
            survey.Title = dto.Title;
            survey.SurveyType = dto.SurveyType;
            // Updated_at is set in UTC here, and Get and GetAll convert it into the caller's
            // timezone when reading.
            survey.Updated_at = DateTime.UtcNow;
            UnitOfWork.Survey.Update(survey);

            var existingSurveyQuestions = await UnitOfWork.SurveyQuestion.GetQueryable(x => x.SurveyId == Id).ToListAsync();
            UnitOfWork.SurveyQuestion.DeleteRange(existingSurveyQuestions.ToArray());
            // New questions follow the same AnswersJSON rule as Add: an empty string for Star and
            // Textarea, and the serialized AnswerOptions for every other type.
            foreach(var question in dto.Questions)
            {
                var surveyQA = new SurveyQuestion
                {
                    Question = question.Question,
                    QuestionType = question.QuestionType,
                    SurveyId = survey.Id,
                    AnswersJSON = (question.QuestionType == (int)SurveyQuestionType.Star || question.QuestionType == (int)SurveyQuestionType.Textarea)
                    ? "" 
                    : JsonSerializer.Serialize(question.AnswerOptions)
                };
                UnitOfWork.SurveyQuestion.Add(surveyQA);
            }
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Stores one customer's answers and returns the new CustomerSurvey Id. The customer, the
        /// user entity and the tenant come only from the decrypted token, never from other dto
        /// fields. Token must arrive URL-escaped, because Uri.UnescapeDataString is applied before
        /// decryption, and any failure in either step becomes "Invalid Token".
        /// </summary>
        public async Task<long> AddCustomerSurvey(CustomerSurveyVM dto)
        {
            string decryptedToken = string.Empty;
            try
            {
                decryptedToken = EncryptionHelper.Decrypt(Uri.UnescapeDataString(dto.Token));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Token");
            }
            // As in GetAll, malformed JSON after decryption throws JsonException from here, while
            // the literal null ends up as "Invalid Token".
            var tokenData = JsonSerializer.Deserialize<CustomerSurveyTokenVM>(decryptedToken);
            if (tokenData == null)
            {
                throw new Exception("Invalid Token");
            }
            var customerSurvey = new CustomerSurvey
            {
                CustomerId = tokenData.CustomerId,
                UserEntityId = tokenData.UserEntityId,
                TenantId = tokenData.TenantId
            };
            // The parent is saved on its own first so that customerSurvey.Id is filled in before
            // it is copied into each CustomerSurveyId.
            UnitOfWork.CustomerSurvey.Add(customerSurvey);
            await UnitOfWork.SaveChangesAsync();

            foreach (var item in dto.Surveys)
            {
                // Each answered question becomes a JSON string with the lower-case keys title and
                // quesAns. For a question titled Timeliness, the string looks like
                // {"title":"Timeliness","quesAns":...}. TransformSurveyQuestions deserializes
                // these strings when reading.
                var answeredQuestions = item.Questions.Select(question => JsonSerializer.Serialize(new
                {
                    title = question.Title,
                    quesAns = question.QuesAns
                })).ToList();
                // Each survey the customer answered gets one row holding its SurveyType, its
                // Reviews rating and its Feedback. GetCustomerSurveyKPIs counts these rows.
                var customerSurveyQuestion = new CustomerSurveyQuestion
                {
                    SurveyQuestions = answeredQuestions,
                    SurveyType = item.SurveyType,
                    Reviews = item.Reviews,
                    Feedback = item.Feedback,
                    CustomerSurveyId = customerSurvey.Id
                };

                UnitOfWork.CustomerSurveyQuestions.Add(customerSurveyQuestion);
            }
            // A single save commits every answer row. If dto.Surveys is empty, the CustomerSurvey
            // row stands alone.
            await UnitOfWork.SaveChangesAsync();
            return customerSurvey.Id;
        }

        /// <summary>
        /// Looks up a customer survey by id alone, with no tenant filter, and returns an empty dto
        /// when nothing is found. Customer, the answer rows and UserEntity.User are loaded through
        /// Include because the mapping below reads through each of them.
        /// </summary>
        public async Task<CustomerSurveyDto> GetCustomerSurvey(long? customerSurveyId, string Timezone)
        {
            var customerSurvey = await UnitOfWork.CustomerSurvey.GetQueryable(x => x.Id.Equals(customerSurveyId))
                .Include(x => x.Customer)
                .Include(x => x.CustomerSurveyQuestions)
                .Include(x => x.UserEntity)
                .ThenInclude(x => x.User).FirstOrDefaultAsync();
            if(customerSurvey is null)
            {
                return new CustomerSurveyDto();
            }
            // Created_at is shifted into the timezone and formatted with the full month name, a
            // two-digit day, the year, and 12-hour time with AM or PM. Each stored answer string
            // is parsed back by TransformSurveyQuestions.
            var customerSurveyResult = new CustomerSurveyDto
            {
                Id = customerSurvey.Id,
                CustomerEmail = customerSurvey.Customer.Email,
                CustomerName = $"{customerSurvey.Customer.FirstName} {customerSurvey.Customer.LastName}",
                Provider = $"{customerSurvey.UserEntity.User.FirstName} {customerSurvey.UserEntity.User.LastName}",
                Created_at = TimeZoneConverter.ConvertToTimezone(customerSurvey.Created_at, Timezone).ToString("MMMM dd, yyyy hh:mm tt"),
                Surveys = customerSurvey.CustomerSurveyQuestions.Select(c => new CustomerSurveyAnswersDto
                         {
                             Id = c.Id,
                             Questions = TransformSurveyQuestions(c.SurveyQuestions),
                             SurveyType = c.SurveyType,
                             Reviews = c.Reviews,
                             Feedback = c.Feedback
                         }).ToList()
            };

            return customerSurveyResult;
        }
        /// <summary>
        /// Pages a tenant's customer surveys, newest first. If the tenant has no rows at all,
        /// search is returned unchanged, so Data, TotalCount and the paging flags keep whatever
        /// values the caller sent.
        /// </summary>
        public async Task<SearchPage> GetCustomerSurveys(Guid? TenantId, SearchPage search, string Timezone)
        {
            var query = UnitOfWork.CustomerSurvey.GetQueryable(x => x.TenantId.Equals(TenantId))
                        .Include(x => x.CustomerSurveyQuestions)
                        .Include(x => x.UserEntity)
                        .ThenInclude(x => x.User)
                        .AsQueryable();

            if (!query.Any())
            {
                return search;
            }

            // The search is case-insensitive because both sides are lowercased. A row matches when
            // the term appears in the customer's first or last name or in the provider user's
            // first or last name. Null last names are skipped by the explicit checks.
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var searchTerm = search.SearchTerm.ToLower();
                query = query.Where(x =>
                    x.Customer.FirstName.ToLower().Contains(searchTerm) ||
                    (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(searchTerm)) ||
                    x.UserEntity.User.FirstName.ToLower().Contains(searchTerm) ||
                    (x.UserEntity.User.LastName != null && x.UserEntity.User.LastName.ToLower().Contains(searchTerm))
                );
            }

            // Pages start at 1. With CurrentPage 3 and PageSize 10, the query skips 20 rows and
            // takes 10.
            var customerSurveys = await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            // The count covers the whole filtered query, not just the page. For example, 25
            // matches with PageSize 10 give TotalPages 3, and on page 3 HasNext is false and
            // HasPrevious is true.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            // Customers for this page are fetched in one separate call through UnitOfWork.Client,
            // keyed by the page's CustomerIds, and are not loaded through Include.
            var customerIds = customerSurveys.Select(x => x.CustomerId).AsEnumerable();

            var customers = await UnitOfWork.Client.GetAll(x => customerIds.Contains(x.Id));

            var customerSurveysData = new List<CustomerSurveyDto>();

            foreach (var item in customerSurveys)
            {
                var customer = customers.FirstOrDefault(x => x.Id == item.CustomerId);

                // A survey whose customer is not among those fetched is left out of Data. Data can
                // then hold fewer items than PageSize while TotalCount still includes that survey.
                if (customer != null)
                {
                    // The Provider expression tolerates a missing UserEntity or User, so the
                    // missing name parts become empty strings around the space.
                    var customerSurveyResult = new CustomerSurveyDto
                    {
                        Id = item.Id,
                        CustomerEmail = customer.Email,
                        CustomerName = customer.FirstName + " " + customer.LastName,
                        Provider = (item.UserEntity?.User?.FirstName ?? string.Empty) + " " + (item?.UserEntity?.User?.LastName ?? string.Empty),
                        Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, Timezone).ToString("MMMM dd, yyyy hh:mm tt"),
                        Surveys = item.CustomerSurveyQuestions.Select(c => new CustomerSurveyAnswersDto
                        {
                            Id = c.Id,
                            Questions = TransformSurveyQuestions(c.SurveyQuestions),
                            SurveyType = c.SurveyType,
                            Reviews = c.Reviews,
                            Feedback = c.Feedback
                        }).ToList()
                    };
                    customerSurveysData.Add(customerSurveyResult);
                }
            }

            search.Data = customerSurveysData;

            return search;
        }




        /// <summary>
        /// Uses the same search, ordering and paging as GetCustomerSurveys, but is scoped to one
        /// customer and loads Customer through Include. If the customer has no rows, search comes
        /// back unchanged.
        /// </summary>
        public async Task<SearchPage> GetSurveysByCustomer(Guid CustomerId, int SurveyType, SearchPage search, string Timezone)
        {
            var query = UnitOfWork.CustomerSurvey.GetQueryable(x => x.CustomerId.Equals(CustomerId))
                        .Include(x => x.Customer)
                        .Include(x => x.CustomerSurveyQuestions)
                        .Include(x => x.UserEntity)
                        .ThenInclude(x => x.User)
                        .AsQueryable();
            
            if (!query.Any())
            {
                return search;
            }

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var searchTerm = search.SearchTerm.ToLower();
                query = query.Where(x =>
                    x.Customer.FirstName.ToLower().Contains(searchTerm) ||
                    (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(searchTerm)) ||
                    x.UserEntity.User.FirstName.ToLower().Contains(searchTerm) ||
                    (x.UserEntity.User.LastName != null && x.UserEntity.User.LastName.ToLower().Contains(searchTerm))
                );
            }

            var customerSurveys = await query
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            // SurveyType filters only the answer rows inside each result, not the results
            // themselves. A customer survey with no answers of that type still appears, with an
            // empty Surveys list, and still counts in TotalCount. Names are joined with a char '
            // ', which concatenates the same way a one-space string would.
            var customerSurveysResult = customerSurveys.Select(x => new CustomerSurveyDto
            {
                Id = x.Id,
                CustomerEmail = x.Customer.Email,
                CustomerName = x.Customer.FirstName + ' ' + x.Customer.LastName,
                Provider = x.UserEntity.User.FirstName + ' ' + x.UserEntity.User.LastName,
                Created_at = TimeZoneConverter.ConvertToTimezone(x.Created_at, Timezone).ToString("MMMM dd, yyyy hh:mm tt"),
                Surveys = x.CustomerSurveyQuestions.Where(e=>e.SurveyType == SurveyType).Select(c => new CustomerSurveyAnswersDto
                {
                    Id = c.Id,
                    Questions = TransformSurveyQuestions(c.SurveyQuestions),
                    SurveyType = c.SurveyType,
                    Reviews = c.Reviews,
                    Feedback = c.Feedback
                }).ToList()

            }).ToList();

            search.Data = customerSurveysResult;
            return search;
        }

        /// <summary>
        /// Flattens every answer row of the tenant's customer surveys into memory and counts them
        /// there. For each survey type, a rating of 4 or more counts as positive and 3 or less as
        /// negative. For example, RMTSurvey ratings 5, 4 and 3 give PositiveRMTReviews 2,
        /// NegativeRMTReviews 1, and one each in the five-, four- and three-star buckets.
        /// TotalReviews counts every row, whatever its type or rating, so the five star buckets
        /// need not add up to it.
        /// </summary>
        public async Task<CustomerSurveyKPIsDto> GetCustomerSurveyKPIs(Guid TenantId)
        {
            var surveyAnswers = await UnitOfWork.CustomerSurvey.GetQueryable(x => x.TenantId.Equals(TenantId))
                .Include(x => x.CustomerSurveyQuestions)
                .AsQueryable().SelectMany(x => x.CustomerSurveyQuestions)
                .ToListAsync();
            var customerSurveyKPIs = new CustomerSurveyKPIsDto
            {
                TotalReviews = surveyAnswers.Count,
                PositiveRMTReviews = surveyAnswers.Count(a => a.SurveyType == (int)SurveyType.RMTSurvey && a.Reviews >= 4),
                PositiveESPReviews = surveyAnswers.Count(a => a.SurveyType == (int)SurveyType.ServiceProviderSurvey && a.Reviews >= 4),
                NegativeRMTReviews = surveyAnswers.Count(a => a.SurveyType == (int)SurveyType.RMTSurvey && a.Reviews <= 3),
                NegativeESPReviews = surveyAnswers.Count(a => a.SurveyType == (int)SurveyType.ServiceProviderSurvey && a.Reviews <= 3),
                FiveStarReviews = surveyAnswers.Count(a => a.Reviews == 5),
                FourStarReviews = surveyAnswers.Count(a => a.Reviews == 4),
                ThreeStarReviews = surveyAnswers.Count(a => a.Reviews == 3),
                TwoStarReviews = surveyAnswers.Count(a => a.Reviews == 2),
                OneStarReviews = surveyAnswers.Count(a => a.Reviews == 1),

            };
            return customerSurveyKPIs;
        }

        /// <summary>
        /// Seeds a tenant with two default sets of five entries each, one set for RMTSurvey and one
        /// for ServiceProviderSurvey. Each tuple becomes its own Survey holding a single radio
        /// question, so one call adds ten surveys and ten questions. Nothing checks for defaults
        /// that already exist, so calling this twice adds duplicates.
        /// </summary>
        public async Task AddDefaultSurveyQuestions(Guid tenantId)
        {
            await AddSurveyWithQuestions(tenantId, SurveyType.RMTSurvey, new List<(string, string, List<string>)>
            {
                (
                    "Overall Satisfaction with the Referral Process",
                    "How satisfied are you with the referral service you received?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Ease of Connecting with Service Provider",
                    "Was it easy to connect with the service provider through our referral process?",
                    new List<string> { "Very Easy", "Easy", "Neutral", "Difficult", "Very Difficult" }
                ),
                (
                    "Timeliness of the Referral",
                    "Did you receive the referral and connection in a timely manner?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Clarity of Communication",
                    "How clear and helpful were the instructions and communication provided by our team?",
                    new List<string> { "Very Clear and Helpful", "Clear and Helpful", "Neutral", "Unclear and Unhelpful", "Very Unclear and Unhelpful" }
                ),
                (
                    "Likelihood to Recommend Our Referral Service",
                    "Based on your experience, how likely are you to recommend our referral service to others?",
                    new List<string> { "Very Likely", "Likely", "Neutral", "Unlikely", "Very Unlikely" }
                )
            });

            await AddSurveyWithQuestions(tenantId, SurveyType.ServiceProviderSurvey, new List<(string, string, List<string>)>
            {
                (
                    "Overall Satisfaction with the Service Provider",
                    "How satisfied are you with the quality of service?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Professionalism of Service Provider",
                    "Was the service provider professional and courteous during your interactions?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Timeliness of Service",
                    "Did the provider see you in a timely manner?",
                    new List<string> { "Strongly Agree", "Agree", "Neutral", "Disagree", "Strongly Disagree" }
                ),
                (
                    "Satisfaction with Results/Outcome",
                    "Are you satisfied with the results or outcomes of the service you received?",
                    new List<string> { "Very Satisfied", "Satisfied", "Neutral", "Dissatisfied", "Very Dissatisfied" }
                ),
                (
                    "Likelihood to Return to this Provider",
                    "Based on your experience, how likely are you to seek services from this provider again?",
                    new List<string> { "Very Likely", "Likely", "Neutral", "Unlikely", "Very Unlikely" }
                )
            });
        }

        /// <summary>
        /// Builds the surveys and the questions in two parallel lists, so index i pairs a survey
        /// with its question. The surveys are saved first to obtain their Ids, which are then
        /// copied onto the questions by index before the second save. Reordering or filtering
        /// either list on its own would attach questions to the wrong surveys.
        /// </summary>
        private async Task AddSurveyWithQuestions(Guid tenantId, SurveyType surveyType, List<(string Title, string Question, List<string> Answers)> surveys)
        {
            var surveysToAdd = new List<Survey>();
            var surveyQuestionsToAdd = new List<SurveyQuestion>();
            foreach (var (title, question, answers) in surveys)
            {
                var survey = new Survey
                {
                    Title = title,
                    SurveyType = (int)surveyType,
                    TenantId = tenantId
                };

                surveysToAdd.Add(survey);

                // SurveyId is left unset here because the survey has no Id until the first save
                // below. Every default question is Radio, with its options serialized as a JSON
                // array.
                var surveyQuestion = new SurveyQuestion
                {
                    Question = question,
                    QuestionType = (int)SurveyQuestionType.Radio,
                    AnswersJSON = JsonSerializer.Serialize(answers)
                };

                surveyQuestionsToAdd.Add(surveyQuestion);
            }

            foreach (var survey in surveysToAdd)
            {
                UnitOfWork.Survey.Add(survey);
            }

            await UnitOfWork.SaveChangesAsync();

            // Both lists are filled in the same loop, so they always have the same length and
            // indexing the question list by the survey count stays in range.
            for (int i = 0; i < surveysToAdd.Count; i++)
            {
                surveyQuestionsToAdd[i].SurveyId = surveysToAdd[i].Id;
            }

            foreach (var surveyQuestion in surveyQuestionsToAdd)
            {
                UnitOfWork.SurveyQuestion.Add(surveyQuestion);
            }

            await UnitOfWork.SaveChangesAsync();
        }


        /// <summary>
        /// Parses each stored answer string back into a CustomerSurveyWithTitleDto. A null or empty
        /// list gives an empty result. An entry that deserializes to null, such as the literal
        /// null, is skipped, while malformed JSON throws JsonException.
        /// </summary>
        private static List<CustomerSurveyWithTitleDto> TransformSurveyQuestions(List<string> surveyQuestions)
        {
            if (surveyQuestions == null || !surveyQuestions.Any())
            {
                return new List<CustomerSurveyWithTitleDto>();
            }

            var result = new List<CustomerSurveyWithTitleDto>();

            foreach (var question in surveyQuestions)
            {
                var deserializedQuestion = JsonSerializer.Deserialize<CustomerSurveyWithTitleDto>(question);
                if (deserializedQuestion != null)
                {
                    result.Add(deserializedQuestion);
                }
            }

            return result;
        }
    }

}
