using System.Collections.Generic;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class ApplicationConstants
    {
        /// <summary>
        /// The languages that the product is translated into.
        /// </summary>
        public static readonly IReadOnlyList<string> SupportedLanguages = new[] { "en", "fr", "de", "ja", "zh", "es" };

        /// <summary>
        /// The culture taken for each supported language when the system's culture has none of its own.
        /// </summary>
        public static readonly IReadOnlyList<LanguageDetails> DefaultCultureLookup = new[]
        {
            new LanguageDetails { Language = "en", Culture = "US" },
            new LanguageDetails { Language = "fr", Culture = "FR" },
            new LanguageDetails { Language = "de", Culture = "DE" },
            new LanguageDetails { Language = "ja", Culture = "JP" },
            new LanguageDetails { Language = "zh", Culture = "CN" },
            new LanguageDetails { Language = "es", Culture = "ES" }
        };
    }
}
