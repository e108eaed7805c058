/*
 * Types mirroring the current-login JSON. LoginInformationDto holds the user, tenant, application
 * and theme, and each nested class mirrors one branch. Property names are lowercase so they match
 * the JSON keys. Members typed object take any JSON value, including null, without conversion.
 */
using System;

namespace Dorvorio.Shared.Models.API.Session
{
    public class LoginInformationDto
    {
        public User user { get; set; }
        /// <summary>
        /// The impersonator fields are untyped, so a null or any object shape is kept as read.
        /// </summary>
        public object impersonatorUser { get; set; }
        public Tenant tenant { get; set; }
        public object impersonatorTenant { get; set; }
        public Application application { get; set; }
        public Theme theme { get; set; }
    }

    public class User
    {
        public string name { get; set; }
        public string surname { get; set; }
        public string userName { get; set; }
        public string emailAddress { get; set; }
        public string profilePictureId { get; set; }
        /// <summary>
        /// The user id is an integer, unlike the GUID content ids used elsewhere.
        /// </summary>
        public int id { get; set; }
    }

    public class Tenant
    {
        public string tenancyName { get; set; }
        public string name { get; set; }
        public string darkLogoId { get; set; }
        public string darkLogoFileType { get; set; }
        public string lightLogoId { get; set; }
        public string lightLogoFileType { get; set; }
        public object customCssId { get; set; }
        /// <summary>
        /// Typed object, so a null or text date is kept as it arrived and not parsed into a
        /// DateTime.
        /// </summary>
        public object subscriptionEndDateUtc { get; set; }
        public bool isInTrialPeriod { get; set; }
        public int subscriptionPaymentType { get; set; }
        public Edition edition { get; set; }
        /// <summary>
        /// Per-tenant feature settings as name and value strings; values stay text even when they
        /// hold numbers or flags.
        /// </summary>
        public Featurevalue[] featureValues { get; set; }
        /// <summary>
        /// The parsed DateTime sits beside creationTimeString, which keeps a text form.
        /// </summary>
        public DateTime creationTime { get; set; }
        public int paymentPeriodType { get; set; }
        public string subscriptionDateString { get; set; }
        public string creationTimeString { get; set; }
        public int id { get; set; }
    }

    public class Edition
    {
        public string displayName { get; set; }
        /// <summary>
        /// Trial days and prices are typed object, so they may be null or any number form.
        /// </summary>
        public object trialDayCount { get; set; }
        public object monthlyPrice { get; set; }
        public object annualPrice { get; set; }
        public bool isHighestEdition { get; set; }
        public bool isFree { get; set; }
        public int id { get; set; }
    }

    public class Featurevalue
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class Application
    {
        public string version { get; set; }
        public DateTime releaseDate { get; set; }
        public string currency { get; set; }
        public string currencySign { get; set; }
        public bool allowTenantsToChangeEmailSettings { get; set; }
        public bool userDelegationIsEnabled { get; set; }
        /// <summary>
        /// Two-factor code lifetime in seconds.
        /// </summary>
        public int twoFactorCodeExpireSeconds { get; set; }
        public Features features { get; set; }
    }

    /// <summary>
    /// No members, so any keys under features are dropped when Newtonsoft deserializes, since
    /// unknown members are ignored by default.
    /// </summary>
    public class Features
    {
    }

    /// <summary>
    /// Layout settings plus flags choosing which menu style is used.
    /// </summary>
    public class Theme
    {
        public Basesettings baseSettings { get; set; }
        public bool isLeftMenuUsed { get; set; }
        public bool isTopMenuUsed { get; set; }
        public bool isTabMenuUsed { get; set; }
        public bool allowMenuScroll { get; set; }
    }

    public class Basesettings
    {
        public string theme { get; set; }
        public Layout layout { get; set; }
        public Header header { get; set; }
        public Subheader subHeader { get; set; }
        public Menu menu { get; set; }
        public Footer footer { get; set; }
    }

    public class Layout
    {
        public string layoutType { get; set; }
        public bool darkMode { get; set; }
    }

    public class Header
    {
        public bool desktopFixedHeader { get; set; }
        public bool mobileFixedHeader { get; set; }
        /// <summary>
        /// Typed object, so any JSON value is kept unconverted.
        /// </summary>
        public object minimizeDesktopHeaderType { get; set; }
    }

    public class Subheader
    {
        public bool fixedSubHeader { get; set; }
        public string subheaderStyle { get; set; }
        /// <summary>
        /// Size as an integer, next to style names held as strings.
        /// </summary>
        public int subheaderSize { get; set; }
        public string titleStyle { get; set; }
        public string containerStyle { get; set; }
        public object subContainerStyle { get; set; }
    }

    public class Menu
    {
        public string position { get; set; }
        public string asideSkin { get; set; }
        public bool fixedAside { get; set; }
        public bool allowAsideMinimizing { get; set; }
        public bool defaultMinimizedAside { get; set; }
        public string submenuToggle { get; set; }
        public bool searchActive { get; set; }
        public bool enableSecondary { get; set; }
        public bool hoverableAside { get; set; }
    }

    public class Footer
    {
        public bool fixedFooter { get; set; }
    }

}
