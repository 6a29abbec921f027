/*
 * Defines the shared enums and claim-type strings used by the service contracts, such as BoundType
 * for inbound versus outbound and the EntityTypes value returned by entity deletes and status
 * changes. Several enums give two names to one number. A stored value alone therefore cannot tell
 * which name was meant, and converting such a value to text may produce either name.
 */
namespace Data.Utility.Constants
{
    public enum BoundStatus
    {
        Accepted = 1,
        Rejected = 2,
        Pending = 3,
        Cancelled = 4,
        Requested = 5,
        Contacted = 6,
        NonResponsiveCustomer = 7,
        ServiceBooked = 8,
        ServiceNotBooked = 9,
        ServiceCompleted = 10,
        ServiceNotCompleted = 11,
        Expired = 12,
        /// <summary>
        /// From here on, Declined, CancelledByAdmin, AssignedToAdmin, PendingConnection and
        /// Completed reuse 2, 4, 5, 6 and 10, so a comparison with Declined also matches Rejected.
        /// Only 13 to 15 add new values.
        /// </summary>
        Declined = 2,
        CancelledByAdmin = 4,
        AssignedToAdmin = 5,
        PendingConnection = 6,
        Completed = 10,
        CancelledByDoctor = 13,
        CancelledByReferringDoctor = 14,
        RejectedByAdmin = 15
    }
    public enum BoundType
    {
        InBound = 1,
        OutBound = 2
    }
    /// <summary>
    /// Claim type keys written in urn: form. Because each is a const, its value is copied into
    /// callers at compile time, and changing it needs those callers rebuilt.
    /// </summary>
    public static class CustomClaimTypes
    {
        public const string UserParentId = "urn:User-ParentId";
        public const string OwnerId = "urn:OwnerId";
        public const string ParentRoleName = "urn:ParentRoleName";
        public const string TenantId = "urn:TenantId";
        public const string Timezone = "urn:Timezone";
        public const string NotificationByEmail = "urn:NotificationByEmail";
        public const string NotificationByPhone = "urn:NotificationByPhone";
        public const string AlwaysUniqueId = "urn:AlwaysUniqueId";
    }
    public enum CustomFieldsTypes
    {
        Entity = 1,
        Customer = 2,
        Individual = 3,
        /// <summary>
        /// Network and Affilliate reuse 1 and 3, so they equal Entity and Individual in any
        /// comparison or stored value.
        /// </summary>
        Network = 1,
        Affilliate = 3
    }
    /// <summary>
    /// Shares 1 to 4 with BoundStatus, but here 5 and 6 mean Added and InProcess instead of
    /// Requested and Contacted.
    /// </summary>
    public enum EntityRequestStatus
    {
        Accepted = 1,
        Rejected = 2,
        Pending = 3,
        Cancelled = 4,
        Added = 5,
        InProcess = 6
    }
    public enum EntityRequestType
    {
        Location = 1,
        Category = 2,
        Entity = 3,
        Individual = 4,
        UpdateEntity = 5
    }
    public enum EntityTypes
    {
        Individual = 1,
        Entity = 2,
        /// <summary>
        /// ServiceProvider is Individual under another name with value 1, so a switch cannot list
        /// both as separate cases.
        /// </summary>
        ServiceProvider = Individual
    }
    public enum Gender
    {
        Male = 1,
        Female = 2,
        PreferNotToSay = 3
    }
    public enum LeadSourceBreakdown
    {
        OnlineAd = 1,
        Referral = 2,
        DirectSearch = 3,
        SocialMedia = 4,
        Event = 5
    }
    public enum LocationStatus
    {
        Active = 1,
        Deleted = 2
    }
    public enum MartialStatus
    {
        Single = 1,
        Married = 2,
        Divorced = 3,
        Widowed = 4,
        PreferNotToSay = 5
    }
    public enum NoteType
    {
        Public = 1,
        Private = 2
    }
    public enum OTPValidationTypes
    {
        UserEntity = 1
    }
    public enum PreferredContact
    {
        Email = 1,
        SMS = 2
    }
    public enum PreferredLanguage
    {
        English = 1,
        Spanish = 2,
        Mexican = 3,
        French = 4,
        Russian = 5,
        German = 6,
        Chinese = 7,
        Italian = 8,
        Arabic = 9,
        Korean = 10,
        Portuguese = 11,
        Dutch = 12,
        HaitianCreole = 13,
        Urdu = 14,
        Hindi = 15
    }
    public enum ReferralPathType
    {
        Defined = 1,
        Driven = 2
    }
    public enum ReferralSourceType
    {
        TeamCreated = 1,
        InboundReferral = 2
    }
    public enum Relationships
    {
        Spouse = 1,
        Child = 2,
        Parent = 3,
        Sibling = 4,
        Other = 5
    }

    public enum SearchStates
    {
        State = 1,
        County = 2,
        City = 3
    }
    public enum SurveyQuestionType
    {
        Star = 1,
        Dropdown = 2,
        Radio = 3,
        Textarea = 4
    }
    public enum SurveyType
    {
        RMTSurvey = 1,
        ServiceProviderSurvey = 2
    }
    /// <summary>
    /// Values 1 to 12 match BoundStatus by number, so ReferralContacted and BoundStatus.Contacted
    /// are both 6. From 13 on the two diverge, with 13 meaning ReferralVisit here and
    /// CancelledByDoctor there.
    /// </summary>
    public enum TrailStatus
    {
        ReferralAccepted = 1,
        ReferralRejected = 2,
        ReferralPending = 3,
        ReferralCancelled = 4,
        ReferralRequested = 5,
        ReferralContacted = 6,
        ReferralNonResponsiveCustomer = 7,
        ReferralServiceBooked = 8,
        ReferralServiceNotBooked = 9,
        ReferralServiceCompleted = 10,
        ReferralServiceNotCompleted = 11,
        ReferralExpired = 12,
        ReferralVisit = 13,
        ReferralAppointment = 14,
        CustomerDataChanged = 15,
        Manual = 16,
        SetAssignServiceProvider = 17
    }
    public enum TrailTypes
    {
        Refer = 1,
        Appointment = 2,
        Visit = 3,
        CustomerAudit = 4,
        StatusChanged = 5
    }
    public enum TwoFactorAuthenticationTypes
    {
        Email = 1,
        Phone = 2
    }
    public enum UserStatus
    {
        Active = 1,
        Inactive = 2,
        Cancelled = 3,
        Pending = 4,
        Deleted = 5,
        Expired = 6
    }
    public enum UserTypes
    {
        Admin = 1,
        Entity = 2,
        AdminStaff = 3,
        EntityStaff = 4
    }
    public enum SearchType
    {
        Business = 1,
        Email = 2,
        Address = 3
    }
    public enum AddressType
    {
        Physical = 1
    }
    /// <summary>
    /// The numbering differs from SearchStates, where State is 1 and City is 3, so casting between
    /// the two enums changes meaning.
    /// </summary>
    public enum FilterLocationBy
    {
        City = 1,
        State = 2,
        County = 3,
        Location = 4,
        Employee = 5
    }
}
