// Stand-in for the Tesserae UI library: codes, names and flags of languages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tesserae
{
    public static class Languages
    {
        // The BCP 47 code and English name of each language.
        private static readonly Dictionary<Language, (string Code, string Name)> Info = new Dictionary<Language, (string Code, string Name)>
        {
            [Language.Afrikaans] = ("af", "Afrikaans"),
            [Language.Afrikaans_Namibia] = ("af-NA", "Afrikaans (Namibia)"),
            [Language.Afrikaans_South_Africa] = ("af-ZA", "Afrikaans (South Africa)"),
            [Language.Albanian] = ("sq", "Albanian"),
            [Language.Amharic] = ("am", "Amharic"),
            [Language.Amharic_Ethiopia] = ("am-ET", "Amharic (Ethiopia)"),
            [Language.Arabic] = ("ar", "Arabic"),
            [Language.Arabic_Algeria] = ("ar-DZ", "Arabic (Algeria)"),
            [Language.Arabic_Arab_World] = ("ar-001", "Arabic (Arab World)"),
            [Language.Arabic_Bahrain] = ("ar-BH", "Arabic (Bahrain)"),
            [Language.Arabic_Djibouti] = ("ar-DJ", "Arabic (Djibouti)"),
            [Language.Arabic_Egypt] = ("ar-EG", "Arabic (Egypt)"),
            [Language.Arabic_Iraq] = ("ar-IQ", "Arabic (Iraq)"),
            [Language.Arabic_Jordan] = ("ar-JO", "Arabic (Jordan)"),
            [Language.Arabic_Kuwait] = ("ar-KW", "Arabic (Kuwait)"),
            [Language.Arabic_Lebanon] = ("ar-LB", "Arabic (Lebanon)"),
            [Language.Arabic_Libya] = ("ar-LY", "Arabic (Libya)"),
            [Language.Arabic_Mauritania] = ("ar-MR", "Arabic (Mauritania)"),
            [Language.Arabic_Morocco] = ("ar-MA", "Arabic (Morocco)"),
            [Language.Arabic_Oman] = ("ar-OM", "Arabic (Oman)"),
            [Language.Arabic_Palestine] = ("ar-PS", "Arabic (Palestine)"),
            [Language.Arabic_Qatar] = ("ar-QA", "Arabic (Qatar)"),
            [Language.Arabic_Saudi_Arabia] = ("ar-SA", "Arabic (Saudi Arabia)"),
            [Language.Arabic_Syria] = ("ar-SY", "Arabic (Syria)"),
            [Language.Arabic_Tunisia] = ("ar-TN", "Arabic (Tunisia)"),
            [Language.Arabic_United_Arab_Emirates] = ("ar-AE", "Arabic (United Arab Emirates)"),
            [Language.Arabic_Yemen] = ("ar-YE", "Arabic (Yemen)"),
            [Language.Armenian] = ("hy", "Armenian"),
            [Language.Armenian_Armenia] = ("hy-AM", "Armenian (Armenia)"),
            [Language.Autuguese_Northern] = ("pt-PT", "Portuguese (Northern)"),
            [Language.Azerbaijani] = ("az", "Azerbaijani"),
            [Language.Basque_Spain] = ("eu-ES", "Basque (Spain)"),
            [Language.Belarusian] = ("be", "Belarusian"),
            [Language.Belarusian_Belarus] = ("be-BY", "Belarusian (Belarus)"),
            [Language.Bosnian_Bosnia_and_Herzegovina] = ("bs-BA", "Bosnian (Bosnia and Herzegovina)"),
            [Language.Bulgarian] = ("bg", "Bulgarian"),
            [Language.Burmese_Myanmar] = ("my-MM", "Burmese (Myanmar)"),
            [Language.Catalan] = ("ca", "Catalan"),
            [Language.Catalan_Spain] = ("ca-ES", "Catalan (Spain)"),
            [Language.Cebuano_Philippines] = ("ceb-PH", "Cebuano (Philippines)"),
            [Language.Chinese] = ("zh", "Chinese"),
            [Language.Chinese_Hong_Kong] = ("zh-HK", "Chinese (Hong Kong)"),
            [Language.Chinese_Macao] = ("zh-MO", "Chinese (Macao)"),
            [Language.Chinese_Simplified] = ("zh-Hans", "Chinese (Simplified)"),
            [Language.Chinese_Singapore] = ("zh-SG", "Chinese (Singapore)"),
            [Language.Chinese_Taiwan] = ("zh-TW", "Chinese (Taiwan)"),
            [Language.Chinese_Traditional] = ("zh-Hant", "Chinese (Traditional)"),
            [Language.Croatian] = ("hr", "Croatian"),
            [Language.Czech] = ("cs", "Czech"),
            [Language.Dagbani_Ghana] = ("dag-GH", "Dagbani (Ghana)"),
            [Language.Danish] = ("da", "Danish"),
            [Language.Danish_Denmark] = ("da-DK", "Danish (Denmark)"),
            [Language.Dutch] = ("nl", "Dutch"),
            [Language.Dutch_Belgium] = ("nl-BE", "Dutch (Belgium)"),
            [Language.Dutch_Netherlands] = ("nl-NL", "Dutch (Netherlands)"),
            [Language.Dutch_South_Africa] = ("nl-ZA", "Dutch (South Africa)"),
            [Language.Dutch_Suriname] = ("nl-SR", "Dutch (Suriname)"),
            [Language.English] = ("en", "English"),
            [Language.English_Australia] = ("en-AU", "English (Australia)"),
            [Language.English_British] = ("en-GB", "English (British)"),
            [Language.English_Canada] = ("en-CA", "English (Canada)"),
            [Language.English_East_Africa] = ("en-KE", "English (East Africa)"),
            [Language.English_Ghana] = ("en-GH", "English (Ghana)"),
            [Language.English_Hong_Kong_SAR_China] = ("en-HK", "English (Hong Kong SAR China)"),
            [Language.English_India] = ("en-IN", "English (India)"),
            [Language.English_Ireland] = ("en-IE", "English (Ireland)"),
            [Language.English_Jamaica] = ("en-JM", "English (Jamaica)"),
            [Language.English_Kenya] = ("en-KE", "English (Kenya)"),
            [Language.English_Malaysia] = ("en-MY", "English (Malaysia)"),
            [Language.English_New_Zealand] = ("en-NZ", "English (New Zealand)"),
            [Language.English_Nigeria] = ("en-NG", "English (Nigeria)"),
            [Language.English_Philippines] = ("en-PH", "English (Philippines)"),
            [Language.English_Singapore] = ("en-SG", "English (Singapore)"),
            [Language.English_Sint_Maarten] = ("en-SX", "English (Sint Maarten)"),
            [Language.English_South_Africa] = ("en-ZA", "English (South Africa)"),
            [Language.English_South_Sudan] = ("en-SS", "English (South Sudan)"),
            [Language.English_Tanzania] = ("en-TZ", "English (Tanzania)"),
            [Language.English_Trinidad_and_Tobago] = ("en-TT", "English (Trinidad and Tobago)"),
            [Language.English_United_Kingdom] = ("en-GB", "English (United Kingdom)"),
            [Language.English_United_States] = ("en-US", "English (United States)"),
            [Language.English_Zambia] = ("en-ZM", "English (Zambia)"),
            [Language.English_Zimbabwe] = ("en-ZW", "English (Zimbabwe)"),
            [Language.Esperanto] = ("eo", "Esperanto"),
            [Language.Esperanto_International] = ("eo-001", "Esperanto (International)"),
            [Language.Estonian] = ("et", "Estonian"),
            [Language.Filipino_Philippines] = ("fil-PH", "Filipino (Philippines)"),
            [Language.Finnish] = ("fi", "Finnish"),
            [Language.Finnish_Finland] = ("fi-FI", "Finnish (Finland)"),
            [Language.French] = ("fr", "French"),
            [Language.French_Belgium] = ("fr-BE", "French (Belgium)"),
            [Language.French_Benin] = ("fr-BJ", "French (Benin)"),
            [Language.French_Burkina_Faso] = ("fr-BF", "French (Burkina Faso)"),
            [Language.French_Cameroon] = ("fr-CM", "French (Cameroon)"),
            [Language.French_Canada] = ("fr-CA", "French (Canada)"),
            [Language.French_France] = ("fr-FR", "French (France)"),
            [Language.French_Guinea] = ("fr-GN", "French (Guinea)"),
            [Language.French_Luxembourg] = ("fr-LU", "French (Luxembourg)"),
            [Language.French_Mali] = ("fr-ML", "French (Mali)"),
            [Language.French_Morocco] = ("fr-MA", "French (Morocco)"),
            [Language.French_Switzerland] = ("fr-CH", "French (Switzerland)"),
            [Language.French_Tunisia] = ("fr-TN", "French (Tunisia)"),
            [Language.Galician_Spain] = ("gl-ES", "Galician (Spain)"),
            [Language.Georgian] = ("ka", "Georgian"),
            [Language.Georgian_Georgia] = ("ka-GE", "Georgian (Georgia)"),
            [Language.German] = ("de", "German"),
            [Language.German_Austria] = ("de-AT", "German (Austria)"),
            [Language.German_Germany] = ("de-DE", "German (Germany)"),
            [Language.German_Switzerland] = ("de-CH", "German (Switzerland)"),
            [Language.Greek_Greece] = ("el-GR", "Greek (Greece)"),
            [Language.Gujarati_India] = ("gu-IN", "Gujarati (India)"),
            [Language.Hausa_Nigeria] = ("ha-NG", "Hausa (Nigeria)"),
            [Language.Hebrew_Israel] = ("he-IL", "Hebrew (Israel)"),
            [Language.Hindi_India] = ("hi-IN", "Hindi (India)"),
            [Language.Hungarian_Hungary] = ("hu-HU", "Hungarian (Hungary)"),
            [Language.Icelandic_Iceland] = ("is-IS", "Icelandic (Iceland)"),
            [Language.Igbo_Nigeria] = ("ig-NG", "Igbo (Nigeria)"),
            [Language.Indonesian_Indonesia] = ("id-ID", "Indonesian (Indonesia)"),
            [Language.Italian] = ("it", "Italian"),
            [Language.Italian_Italy] = ("it-IT", "Italian (Italy)"),
            [Language.Italian_Switzerland] = ("it-CH", "Italian (Switzerland)"),
            [Language.Japanese] = ("ja", "Japanese"),
            [Language.Japanese_Japan] = ("ja-JP", "Japanese (Japan)"),
            [Language.Javanese_Indonesia] = ("jv-ID", "Javanese (Indonesia)"),
            [Language.Kannada_India] = ("kn-IN", "Kannada (India)"),
            [Language.Kazakh_Kazakhstan] = ("kk-KZ", "Kazakh (Kazakhstan)"),
            [Language.Khmer_Cambodia] = ("km-KH", "Khmer (Cambodia)"),
            [Language.Kikuyu_Kenya] = ("ki-KE", "Kikuyu (Kenya)"),
            [Language.Kinyarwanda_Rwanda] = ("rw-RW", "Kinyarwanda (Rwanda)"),
            [Language.Korean] = ("ko", "Korean"),
            [Language.Korean_North_Korea] = ("ko-KP", "Korean (North Korea)"),
            [Language.Korean_South_Korea] = ("ko-KR", "Korean (South Korea)"),
            [Language.Kyrgyz_Kyrgyzstan] = ("ky-KG", "Kyrgyz (Kyrgyzstan)"),
            [Language.Lao_Laos] = ("lo-LA", "Lao (Laos)"),
            [Language.Latvian] = ("lv", "Latvian"),
            [Language.Latvian_Latvia] = ("lv-LV", "Latvian (Latvia)"),
            [Language.Lithuanian] = ("lt", "Lithuanian"),
            [Language.Lithuanian_Lithuania] = ("lt-LT", "Lithuanian (Lithuania)"),
            [Language.Luganda_Uganda] = ("lg-UG", "Luganda (Uganda)"),
            [Language.Luo_Kenya] = ("luo-KE", "Luo (Kenya)"),
            [Language.Malay] = ("ms", "Malay"),
            [Language.Malay_Malaysia] = ("ms-MY", "Malay (Malaysia)"),
            [Language.Malayalam_India] = ("ml-IN", "Malayalam (India)"),
            [Language.Maltese_Malta] = ("mt-MT", "Maltese (Malta)"),
            [Language.Mandarin_Taiwan] = ("zh-TW", "Mandarin (Taiwan)"),
            [Language.Marathi_India] = ("mr-IN", "Marathi (India)"),
            [Language.Mongolian_Mongolia] = ("mn-MN", "Mongolian (Mongolia)"),
            [Language.Nepali_India] = ("ne-IN", "Nepali (India)"),
            [Language.Northern_Sotho_South_Africa] = ("nso-ZA", "Northern Sotho (South Africa)"),
            [Language.Norwegian_Bokmal] = ("nb", "Norwegian Bokmal"),
            [Language.Pashto] = ("ps", "Pashto"),
            [Language.Persian_Iran] = ("fa-IR", "Persian (Iran)"),
            [Language.Polish] = ("pl", "Polish"),
            [Language.Polish_Poland] = ("pl-PL", "Polish (Poland)"),
            [Language.Portuguese_Angola] = ("pt-AO", "Portuguese (Angola)"),
            [Language.Portuguese_Brazil] = ("pt-BR", "Portuguese (Brazil)"),
            [Language.Portuguese_Cape_Verde] = ("pt-CV", "Portuguese (Cape Verde)"),
            [Language.Portuguese_Guinea_Bissau] = ("pt-GW", "Portuguese (Guinea Bissau)"),
            [Language.Portuguese_Mozambique] = ("pt-MZ", "Portuguese (Mozambique)"),
            [Language.Portuguese_Portugal] = ("pt-PT", "Portuguese (Portugal)"),
            [Language.Portuguese_Sao_Tome_Principe] = ("pt-ST", "Portuguese (Sao Tome Principe)"),
            [Language.Portuguese_Timor_Leste] = ("pt-TL", "Portuguese (Timor Leste)"),
            [Language.Punjabi_India] = ("pa-IN", "Punjabi (India)"),
            [Language.Romanian] = ("ro", "Romanian"),
            [Language.Romanian_Moldova] = ("ro-MD", "Romanian (Moldova)"),
            [Language.Romanian_Romania] = ("ro-RO", "Romanian (Romania)"),
            [Language.Russian] = ("ru", "Russian"),
            [Language.Russian_Russia] = ("ru-RU", "Russian (Russia)"),
            [Language.Serbian_Bosnia_and_Herzegovina] = ("sr-BA", "Serbian (Bosnia and Herzegovina)"),
            [Language.Serbian_Cyrillic_Bosnia_and_Herzegovina] = ("sr-Cyrl-BA", "Serbian Cyrillic (Bosnia and Herzegovina)"),
            [Language.Serbian_Cyrillic_Montenegro] = ("sr-Cyrl-ME", "Serbian Cyrillic (Montenegro)"),
            [Language.Serbian_Cyrillic_Serbia] = ("sr-Cyrl-RS", "Serbian Cyrillic (Serbia)"),
            [Language.Serbian_Latin_Bosnia_and_Herzegovina] = ("sr-Latn-BA", "Serbian Latin (Bosnia and Herzegovina)"),
            [Language.Serbian_Latin_Montenegro] = ("sr-Latn-ME", "Serbian Latin (Montenegro)"),
            [Language.Serbian_Latin_Serbia] = ("sr-Latn-RS", "Serbian Latin (Serbia)"),
            [Language.Sesotho] = ("st", "Sesotho"),
            [Language.Sesotho_Lesotho] = ("st-LS", "Sesotho (Lesotho)"),
            [Language.Shona_Zimbabwe] = ("sn-ZW", "Shona (Zimbabwe)"),
            [Language.Sindhi_Pakistan] = ("sd-PK", "Sindhi (Pakistan)"),
            [Language.Sinhala_Sri_Lanka] = ("si-LK", "Sinhala (Sri Lanka)"),
            [Language.Slovak] = ("sk", "Slovak"),
            [Language.Slovak_Slovakia] = ("sk-SK", "Slovak (Slovakia)"),
            [Language.Slovenian] = ("sl", "Slovenian"),
            [Language.Slovenian_Slovenia] = ("sl-SI", "Slovenian (Slovenia)"),
            [Language.Somali_Somalia] = ("so-SO", "Somali (Somalia)"),
            [Language.Spanish] = ("es", "Spanish"),
            [Language.Spanish_Andorra] = ("es-AD", "Spanish (Andorra)"),
            [Language.Spanish_Argentina] = ("es-AR", "Spanish (Argentina)"),
            [Language.Spanish_Bolivia] = ("es-BO", "Spanish (Bolivia)"),
            [Language.Spanish_Chile] = ("es-CL", "Spanish (Chile)"),
            [Language.Spanish_Colombia] = ("es-CO", "Spanish (Colombia)"),
            [Language.Spanish_Costa_Rica] = ("es-CR", "Spanish (Costa Rica)"),
            [Language.Spanish_Cuba] = ("es-CU", "Spanish (Cuba)"),
            [Language.Spanish_Dominican_Republic] = ("es-DO", "Spanish (Dominican Republic)"),
            [Language.Spanish_Ecuador] = ("es-EC", "Spanish (Ecuador)"),
            [Language.Spanish_Equatorial_Guinea] = ("es-GQ", "Spanish (Equatorial Guinea)"),
            [Language.Spanish_Guatemala] = ("es-GT", "Spanish (Guatemala)"),
            [Language.Spanish_Honduras] = ("es-HN", "Spanish (Honduras)"),
            [Language.Spanish_Mexico] = ("es-MX", "Spanish (Mexico)"),
            [Language.Spanish_Nicaragua] = ("es-NI", "Spanish (Nicaragua)"),
            [Language.Spanish_Panama] = ("es-PA", "Spanish (Panama)"),
            [Language.Spanish_Paraguay] = ("es-PY", "Spanish (Paraguay)"),
            [Language.Spanish_Peru] = ("es-PE", "Spanish (Peru)"),
            [Language.Spanish_Puerto_Rico] = ("es-PR", "Spanish (Puerto Rico)"),
            [Language.Spanish_Spain] = ("es-ES", "Spanish (Spain)"),
            [Language.Spanish_United_States] = ("es-US", "Spanish (United States)"),
            [Language.Spanish_Uruguay] = ("es-UY", "Spanish (Uruguay)"),
            [Language.Spanish_Venezuela] = ("es-VE", "Spanish (Venezuela)"),
            [Language.Swahili_Kenya] = ("sw-KE", "Swahili (Kenya)"),
            [Language.Swahili_Tanzania] = ("sw-TZ", "Swahili (Tanzania)"),
            [Language.Swahili_Uganda] = ("sw-UG", "Swahili (Uganda)"),
            [Language.Swati_Eswatini] = ("ss-SZ", "Swati (Eswatini)"),
            [Language.Swedish] = ("sv", "Swedish"),
            [Language.Swedish_Sweden] = ("sv-SE", "Swedish (Sweden)"),
            [Language.Tamil_India] = ("ta-IN", "Tamil (India)"),
            [Language.Tamil_Malaysia] = ("ta-MY", "Tamil (Malaysia)"),
            [Language.Tamil_Singapore] = ("ta-SG", "Tamil (Singapore)"),
            [Language.Tamil_Sri_Lanka] = ("ta-LK", "Tamil (Sri Lanka)"),
            [Language.Telugu_India] = ("te-IN", "Telugu (India)"),
            [Language.Thai_Thailand] = ("th-TH", "Thai (Thailand)"),
            [Language.Tsonga] = ("ts", "Tsonga"),
            [Language.Turkish] = ("tr", "Turkish"),
            [Language.Turkish_Turkey] = ("tr-TR", "Turkish (Turkey)"),
            [Language.Ukrainian] = ("uk", "Ukrainian"),
            [Language.Ukrainian_Ukraine] = ("uk-UA", "Ukrainian (Ukraine)"),
            [Language.Urdu_India] = ("ur-IN", "Urdu (India)"),
            [Language.Urdu_Pakistan] = ("ur-PK", "Urdu (Pakistan)"),
            [Language.Uzbek_Uzbekistan] = ("uz-UZ", "Uzbek (Uzbekistan)"),
            [Language.Venda_South_Africa] = ("ve-ZA", "Venda (South Africa)"),
            [Language.Vietnamese_Vietnam] = ("vi-VN", "Vietnamese (Vietnam)"),
            [Language.Welsh_United_Kingdom] = ("cy-GB", "Welsh (United Kingdom)"),
            [Language.Wolof_Senegal] = ("wo-SN", "Wolof (Senegal)"),
            [Language.Xhosa_South_Africa] = ("xh-ZA", "Xhosa (South Africa)"),
            [Language.Yoruba_Nigeria] = ("yo-NG", "Yoruba (Nigeria)"),
            [Language.Zulu] = ("zu", "Zulu"),
            [Language.en_US] = ("en-US", "English (United States)"),
            [Language.French_Côte_Ivoire] = ("fr-CI", "French (Côte d'Ivoire)"),
            [Language.Norwegian_Bokmål] = ("nb-NO", "Norwegian Bokmål"),
        };

        private static readonly Dictionary<string, Language> ByCode = BuildByCode();

        private static Dictionary<string, Language> BuildByCode()
        {
            var byCode = new Dictionary<string, Language>(StringComparer.OrdinalIgnoreCase) { ["en-US"] = Language.en_US };
            foreach (var kv in Info)
                if (!byCode.ContainsKey(kv.Value.Code)) byCode[kv.Value.Code] = kv.Key;
            return byCode;
        }

        // The languages without a region; each regional variant falls under one of them.
        public static Language[] SupportedLanguages { get; } = Info.Where(kv => !kv.Value.Code.Contains('-')).Select(kv => kv.Key).ToArray();

        public static bool IsSupportedLanguages(Language language) => Array.IndexOf(SupportedLanguages, language) >= 0;

        public static string EnumToCode(Language language) => Info.TryGetValue(language, out var info) ? info.Code : "en-US";

        // "pt-BR", "pt_br" and "pt" are all understood; an unknown code gives US English.
        public static Language CodeToEnum(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return Language.en_US;
            code = code.Trim().Replace('_', '-');
            if (ByCode.TryGetValue(code, out var language)) return language;
            var dash = code.IndexOf('-');
            if (dash > 0 && ByCode.TryGetValue(code.Substring(0, dash), out language)) return language;
            return Language.en_US;
        }

        public static string GetDisplayName(Language language) => Info.TryGetValue(language, out var info) ? info.Name : language.ToString();

        // The flag emoji of the language's region; a language without a region gets its code ("DE")
        // when fallbackToCode is set, else a white flag.
        public static string GetFlag(this Language language, bool fallbackToCode = true)
        {
            var code = EnumToCode(language);
            var region = code.Split('-').LastOrDefault(p => p.Length == 2 && p.All(char.IsUpper));
            if (region == null || code.IndexOf('-') < 0)
                return fallbackToCode ? code.Split('-')[0].ToUpperInvariant() : "\U0001F3F3";
            var sb = new StringBuilder();
            foreach (var c in region) sb.Append(char.ConvertFromUtf32(0x1F1E6 + (c - 'A')));
            return sb.ToString();
        }

        public static IComponent GetFlagAndLabelComponent(Language language) => UI.TextBlock(GetFlag(language) + " " + GetDisplayName(language));
    }
}
