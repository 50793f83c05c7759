// Stand-in for the Tesserae UI library: the languages the code names (language, or language and region).
namespace Tesserae
{
    public enum Language
    {
        Afrikaans, Afrikaans_Namibia, Afrikaans_South_Africa, Albanian, Amharic, Amharic_Ethiopia, Arabic, Arabic_Algeria,
        Arabic_Arab_World, Arabic_Bahrain, Arabic_Djibouti, Arabic_Egypt, Arabic_Iraq, Arabic_Jordan, Arabic_Kuwait, Arabic_Lebanon,
        Arabic_Libya, Arabic_Mauritania, Arabic_Morocco, Arabic_Oman, Arabic_Palestine, Arabic_Qatar, Arabic_Saudi_Arabia, Arabic_Syria,
        Arabic_Tunisia, Arabic_United_Arab_Emirates, Arabic_Yemen, Armenian, Armenian_Armenia, Autuguese_Northern, Azerbaijani, Basque_Spain,
        Belarusian, Belarusian_Belarus, Bosnian_Bosnia_and_Herzegovina, Bulgarian, Burmese_Myanmar, Catalan, Catalan_Spain, Cebuano_Philippines,
        Chinese, Chinese_Hong_Kong, Chinese_Macao, Chinese_Simplified, Chinese_Singapore, Chinese_Taiwan, Chinese_Traditional, Croatian,
        Czech, Dagbani_Ghana, Danish, Danish_Denmark, Dutch, Dutch_Belgium, Dutch_Netherlands, Dutch_South_Africa,
        Dutch_Suriname, English, English_Australia, English_British, English_Canada, English_East_Africa, English_Ghana, English_Hong_Kong_SAR_China,
        English_India, English_Ireland, English_Jamaica, English_Kenya, English_Malaysia, English_New_Zealand, English_Nigeria, English_Philippines,
        English_Singapore, English_Sint_Maarten, English_South_Africa, English_South_Sudan, English_Tanzania, English_Trinidad_and_Tobago, English_United_Kingdom, English_United_States,
        English_Zambia, English_Zimbabwe, Esperanto, Esperanto_International, Estonian, Filipino_Philippines, Finnish, Finnish_Finland,
        French, French_Belgium, French_Benin, French_Burkina_Faso, French_Cameroon, French_Canada, French_France,
        French_Guinea, French_Luxembourg, French_Mali, French_Morocco, French_Switzerland, French_Tunisia, Galician_Spain, Georgian,
        Georgian_Georgia, German, German_Austria, German_Germany, German_Switzerland, Greek_Greece, Gujarati_India, Hausa_Nigeria,
        Hebrew_Israel, Hindi_India, Hungarian_Hungary, Icelandic_Iceland, Igbo_Nigeria, Indonesian_Indonesia, Italian, Italian_Italy,
        Italian_Switzerland, Japanese, Japanese_Japan, Javanese_Indonesia, Kannada_India, Kazakh_Kazakhstan, Khmer_Cambodia, Kikuyu_Kenya,
        Kinyarwanda_Rwanda, Korean, Korean_North_Korea, Korean_South_Korea, Kyrgyz_Kyrgyzstan, Lao_Laos, Latvian, Latvian_Latvia,
        Lithuanian, Lithuanian_Lithuania, Luganda_Uganda, Luo_Kenya, Malay, Malay_Malaysia, Malayalam_India, Maltese_Malta,
        Mandarin_Taiwan, Marathi_India, Mongolian_Mongolia, Nepali_India, Northern_Sotho_South_Africa, Norwegian_Bokmal, Pashto,
        Persian_Iran, Polish, Polish_Poland, Portuguese_Angola, Portuguese_Brazil, Portuguese_Cape_Verde, Portuguese_Guinea_Bissau, Portuguese_Mozambique,
        Portuguese_Portugal, Portuguese_Sao_Tome_Principe, Portuguese_Timor_Leste, Punjabi_India, Romanian, Romanian_Moldova, Romanian_Romania, Russian,
        Russian_Russia, Serbian_Bosnia_and_Herzegovina, Serbian_Cyrillic_Bosnia_and_Herzegovina, Serbian_Cyrillic_Montenegro, Serbian_Cyrillic_Serbia, Serbian_Latin_Bosnia_and_Herzegovina, Serbian_Latin_Montenegro, Serbian_Latin_Serbia,
        Sesotho, Sesotho_Lesotho, Shona_Zimbabwe, Sindhi_Pakistan, Sinhala_Sri_Lanka, Slovak, Slovak_Slovakia, Slovenian,
        Slovenian_Slovenia, Somali_Somalia, Spanish, Spanish_Andorra, Spanish_Argentina, Spanish_Bolivia, Spanish_Chile, Spanish_Colombia,
        Spanish_Costa_Rica, Spanish_Cuba, Spanish_Dominican_Republic, Spanish_Ecuador, Spanish_Equatorial_Guinea, Spanish_Guatemala, Spanish_Honduras, Spanish_Mexico,
        Spanish_Nicaragua, Spanish_Panama, Spanish_Paraguay, Spanish_Peru, Spanish_Puerto_Rico, Spanish_Spain, Spanish_United_States, Spanish_Uruguay,
        Spanish_Venezuela, Swahili_Kenya, Swahili_Tanzania, Swahili_Uganda, Swati_Eswatini, Swedish, Swedish_Sweden, Tamil_India,
        Tamil_Malaysia, Tamil_Singapore, Tamil_Sri_Lanka, Telugu_India, Thai_Thailand, Tsonga, Turkish, Turkish_Turkey,
        Ukrainian, Ukrainian_Ukraine, Urdu_India, Urdu_Pakistan, Uzbek_Uzbekistan, Venda_South_Africa, Vietnamese_Vietnam, Welsh_United_Kingdom,
        Wolof_Senegal, Xhosa_South_Africa, Yoruba_Nigeria, Zulu, en_US, French_Côte_Ivoire, Norwegian_Bokmål,
    }
}
