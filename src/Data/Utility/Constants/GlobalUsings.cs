// An entity's status is the status of its user account.
global using EntityStatus = Data.Utility.Constants.UserStatus;
