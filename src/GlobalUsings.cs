// Enum types the services read under another name.
global using EntityType = Data.Utility.Constants.EntityTypes;
global using EntityRequestTypeEnum = Data.Utility.Constants.EntityRequestType;
global using RecordStatus = Data.Utility.Constants.TrailStatus;
global using RecordType = Data.Utility.Constants.TrailTypes;
