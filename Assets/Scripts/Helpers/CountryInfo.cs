using System.Linq;

namespace Assets.Scripts.Helpers
{
    public sealed class CountryInfo
    {
        private static readonly string[] _euaCountryCodes = new[]
        {
            "at", // Austria
            "be", // Belgium
            "bg", // Bulgaria
            "hr", // Croatia
            "cy", // Cyprus
            "cz", // Czech Republic
            "dk", // Denmark
            "ee", // Estonia
            "fi", // Finland
            "fr", // France
            "de", // Germany
            "gr", // Greece
            "hu", // Hungary
            "ie", // Ireland
            "it", // Italy
            "lv", // Latvia
            "lt", // Lithuania
            "lu", // Luxembourg
            "mt", // Malta
            "nl", // Netherlands
            "pl", // Poland
            "pt", // Portugal
            "ro", // Romania
            "sk", // Slovakia
            "si", // Slovenia
            "es", // Spain
            "se", // Sweden
            "gb", // United Kingdom
            "ch", // Switzerland, although not a member of the European Union or the European Economic Area,
                  // it is part of the Single Market and requires GDPR-like transfer rules.
        };

        //---------------------------------------------
        public CountryInfo(string country, string countryCode)
        {
            Country = country;
            CountryCode = countryCode;
        }

        //---------------------------------------------
        public string Country { get; private set; }

        //---------------------------------------------
        public string CountryCode { get; private set; }

        //---------------------------------------------
        public static bool IsEua(string countryCode)
        {
            return _euaCountryCodes.Contains(countryCode.ToLowerInvariant());
        }
    }
}
