// The target a custom field belongs to, read as CustomFieldTargetType by the customer lists.
global using CustomFieldTargetType = Data.Utility.Constants.CustomFieldsTypes;
