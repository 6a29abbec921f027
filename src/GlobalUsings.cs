// Enum types the code names otherwise (DESIGN.md: one thing under several names).
global using UserEntityType = Data.Utility.Constants.EntityTypes;
global using EntityType = Data.Utility.Constants.EntityTypes;
global using AccountStatus = Data.Utility.Constants.UserStatus;
global using SurveyTypes = Data.Utility.Constants.SurveyType;
global using EntityStatus = Data.Utility.Constants.UserStatus;
global using CustomFieldTargetType = Data.Utility.Constants.CustomFieldsTypes;
global using EntityRequestTypeEnum = Data.Utility.Constants.EntityRequestType;
global using RecordStatus = Data.Utility.Constants.TrailStatus;
global using RecordType = Data.Utility.Constants.TrailTypes;
