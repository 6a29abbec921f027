using Data.Utility.Constants;

namespace Data.Utility;

/// <summary>What a customer table's search term is matched against: the id of the column searched
/// (<see cref="CustomerStaticTableColumns"/>), any custom field column, or nothing.</summary>
public enum FilterCustomerType
{
    ALL = 0,
    NAME = (int)CustomerStaticTableColumns.Name,
    EMAIL = (int)CustomerStaticTableColumns.Email,
    PHONE = (int)CustomerStaticTableColumns.Phone,
    ADDRESS = (int)CustomerStaticTableColumns.Address,
    CREATED_BY = (int)CustomerStaticTableColumns.CreatedBy
}

/// <summary>The survey an answer was given in (<c>CustomerSurveyQuestion.SurveyType</c>, as <see cref="SurveyType"/>):
/// satisfaction with the referral process, and with the provider's service.</summary>
public enum SurveyTypeProvider
{
    SATISFIED_SCORE_RATE = (int)SurveyType.RMTSurvey,
    LIKELIHOOD_RATE = (int)SurveyType.ServiceProviderSurvey
}

/// <summary>A review's star rating.</summary>
public enum SurveyLevel
{
    ONE = 1,
    TWO = 2,
    THREE = 3,
    FOUR = 4,
    FIVE = 5
}
