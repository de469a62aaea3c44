namespace Gedcom.Common {
    /// <summary>
    /// Tags looked up with GedcomRecordList.GetLineByTag and GetLinesByTag.
    /// </summary>
    public enum GedcomTag {
        ADDR,
        CHIL,
        FILE,
        HUSB,
        NAME,
        PHON,
        SOUR,
        WIFE
    }

    /// <summary>
    /// The SEX line: M and F are the same values as Male and Female.
    /// </summary>
    public enum Sex {
        Unknown,
        Male,
        Female,
        M = Male,
        F = Female
    }

    /// <summary>
    /// Individual events by GEDCOM tag (see GedcomEventStructure). The names are the event type
    /// names stored in the database, so they must stay unique across the three event enums
    /// unless they stand for the same tag. Baptism is CHR, the christening; BAPM is Baptized.
    /// Other is EVEN, whose TYPE line names it.
    /// </summary>
    public enum IndividualEventType {
        Unknown,
        Birth,
        Baptism,
        Death,
        Burial,
        Cremation,
        Adoption,
        Baptized,
        BarMitzvah,
        BasMitzvah,
        Blessing,
        AdultChristening,
        Confirmation,
        FirstCommunion,
        Ordination,
        Naturalization,
        Emigration,
        Immigration,
        Census,
        Probate,
        Will,
        Graduation,
        Retirement,
        Other
    }

    /// <summary>
    /// Individual attributes by GEDCOM tag. Other is FACT or _ATTR, whose TYPE line names it.
    /// </summary>
    public enum IndividualAttributeType {
        Unknown,
        Caste,
        PhysicalDescription,
        Education,
        IdentityNumber,
        Nationality,
        ChildrenCount,
        MarriageCount,
        Occupation,
        Property,
        Religion,
        Residence,
        SocialSecurityNumber,
        NobilityTitle,
        Other
    }

    /// <summary>
    /// Family events by GEDCOM tag. Other is EVEN or _ATTR, whose TYPE line names it.
    /// </summary>
    public enum FamilyEventType {
        Unknown,
        Annulment,
        Census,
        Divorce,
        DivorceFiled,
        Engagement,
        Marriage,
        MarriageBann,
        MarriageContract,
        MarriageLicense,
        MarriageSettlement,
        Residence,
        Other
    }
}
