/*
 * Holds the constant text of the e-reader catalogue: serial-number prefixes, model names, release
 * years and picture file names, each in its own static class, plus the pack-URI base and default
 * collection name in MESSAGES. Nothing here runs; values are combined only where they are read, so
 * a Prefixes label, a Names label and an ImageNames label with the same identifier are not tied
 * together by this code. A picture is located by appending an ImageNames value to
 * MESSAGES.RES_KEY, which ends in a slash, so no separator is needed.
 */
namespace Kindlian.Core
{
    // The e-reader table that KindlianRepository.AddEReaders seeds. A device is recognised by the
    // start of its USB serial number (the longest matching prefix wins); names and years are the
    // models' own. The identifiers are labels only: the values were chosen per AddEReaders line.

    /// <summary>Serial-number prefixes, grouped by the model they identify.</summary>
    public static class Prefixes
    {
        // Kindle (1st Generation), 2007
        public const string T1 = "B001";

        // Kindle (2nd Generation), 2009
        public const string K2 = "B002";
        /// <summary>
        /// A second prefix under the same heading: a serial starting with B002 or with B003 falls
        /// in the 2nd Generation group.
        /// </summary>
        public const string K2_2 = "B003";

        // Kindle DX, 2009
        public const string K3 = "B004";

        // Kindle DX International, 2010
        public const string ST1_39 = "B005";

        // Kindle DX Graphite, 2010
        public const string DX = "B009";

        // Kindle Keyboard (3rd Generation), 2010
        public const string K4 = "B006";
        /// <summary>
        /// The Keyboard heading has three prefixes, K4, ST1_37 and ST1_38, so three different
        /// serial starts lead to one model.
        /// </summary>
        public const string ST1_37 = "B008";
        public const string ST1_38 = "B00A";

        // Kindle (4th Generation), 2011
        public const string ST1_3B = "B00E";

        // Kindle Touch (4th Generation), 2011
        public const string ST1_3E = "B00F";
        public const string ST1_3F = "B010";
        public const string ST1_40 = "B011";

        // Kindle (5th Generation), 2012
        public const string T1_3 = "9023";
        /// <summary>
        /// 9023 and B023 differ only in their first character, so the whole prefix, first character
        /// included, decides the group. B0D4/90D4 and B0C6/90C6 further down are pairs of the same
        /// kind.
        /// </summary>
        public const string T1_5C = "B023";

        // Kindle Paperwhite (5th Generation), 2012
        public const string ST1_41 = "B020";
        public const string ST1_42 = "B024";
        public const string ST1_43 = "B01C";
        public const string T1_4 = "B01F";
        public const string T1_5B = "B01B";
        public const string T1_5D = "B01D";

        // Kindle Paperwhite (6th Generation), 2013
        public const string T1_5E = "B0D5";
        /// <summary>
        /// The 6th Generation Paperwhite group is the largest, with fifteen prefixes running from
        /// T1_5E to Model_108.
        /// </summary>
        public const string T1_5F = "B0D6";
        public const string T1_6 = "B0D7";
        public const string T1_7 = "B0D8";
        public const string T1_8 = "B0F2";
        public const string PW = "B05A";
        public const string PW2_1 = "B0D4";
        /// <summary>
        /// PW2_2 (90D4) and PW2_1 (B0D4) form another pair that differs only in the first
        /// character.
        /// </summary>
        public const string PW2_2 = "90D4";
        public const string PW3 = "B017";
        public const string PW4 = "B060";
        public const string V1_1 = "B062";
        public const string V1_2 = "B05F";
        public const string KO_1 = "B061";
        public const string KO_2 = "B0F4";
        /// <summary>
        /// Names.Model_108 holds "Kindle Paperwhite (6th Generation)", the same model as this
        /// heading, so for Model_108 the two classes agree.
        /// </summary>
        public const string Model_108 = "B0F9";

        // Kindle (7th Generation), 2014
        public const string Fire_10 = "B0C6";
        public const string Fire_11 = "90C6";
        /// <summary>
        /// Names.Model_111 holds "Kindle (7th Generation)", matching this heading, and
        /// ImageNames.Model_111 gives it its own picture.
        /// </summary>
        public const string Model_111 = "B0DD";

        // Kindle Voyage (7th Generation), 2014
        public const string Fire_6 = "B013";
        /// <summary>
        /// Fire_6, Fire_12b, Fire_12, Fire_12a, Fire_13a and Fire_7b are the six Voyage prefixes;
        /// Names has no constant with any of these labels.
        /// </summary>
        public const string Fire_12b = "B054";
        public const string Fire_12 = "B053";
        public const string Fire_12a = "B02A";
        public const string Fire_13a = "B052";
        public const string Fire_7b = "B04F";

        // Kindle Paperwhite (7th Generation), 2015
        public const string Model_61 = "G090G1";
        /// <summary>
        /// Six-character prefixes begin here. No four-character prefix starts with G, and all
        /// values in this class are distinct. A serial therefore matches at most one entry, and the
        /// longest-match rule never has two candidates to choose from.
        /// </summary>
        public const string Model_62 = "G090G2";
        public const string Model_63 = "G090G4";
        public const string Model_64 = "G090G5";
        public const string Model_65 = "G090G6";
        public const string Model_66 = "G090G7";
        public const string Model_67 = "G090KB";
        public const string Model_68 = "G090KC";
        /// <summary>
        /// Model_112 sits under the 2015 heading here; its picture is ImageNames.Model_112 and its
        /// name is kept among the 2015 entries in Names.
        /// </summary>
        public const string Model_112 = "G090KE";

        // Kindle Paperwhite Manga Model (7th Generation), 2016
        public const string Model_71 = "G090LK";
        /// <summary>
        /// The Manga prefixes G090LK and G090LL share the G090 start with the 7th Generation
        /// Paperwhite prefixes and differ from them only in the last two characters.
        /// </summary>
        public const string Model_72 = "G090LL";

        // Kindle Oasis (8th Generation), 2016
        public const string Model_83 = "G0B0GC";
        public const string Model_84 = "G0B0GD";
        /// <summary>
        /// Oasis 8th Generation prefixes start with G0B0, while the other six-character groups
        /// start with G000 or G090, so the third character already separates this group.
        /// </summary>
        public const string Model_85 = "G0B0GR";
        public const string Model_86 = "G0B0GT";
        public const string Model_88 = "G0B0GU";
        public const string Model_89 = "G0B0GS";

        // Kindle (8th Generation), 2016
        public const string Model_69 = "G000K9";
        /// <summary>
        /// No Names constant is called Model_69 or Model_70; the "Kindle (8th Generation)" text is
        /// held by Names.Kindle_Fire_HD_HDX_2018.
        /// </summary>
        public const string Model_70 = "G000KA";

        // Kindle Oasis (9th Generation), 2017
        public const string Model_73 = "G000LV";
        public const string Model_74 = "G000LM";
        public const string Model_75 = "G000LN";
        public const string Model_76 = "G000LP";
        public const string Model_77 = "G000LQ";
        public const string Model_78 = "G000P1";
        public const string Model_79 = "G000P2";
        /// <summary>
        /// Model_73 to Model_80 map to the 9th Generation Oasis, and Names has a constant for each
        /// of these labels holding that same model name.
        /// </summary>
        public const string Model_80 = "G000P6";

        // Kindle Paperwhite (10th Generation), 2018
        public const string Model_81 = "G000PP";
        public const string Model_82 = "G000T2";
        public const string Model_95 = "G000PW";
        public const string Model_96 = "G000T3";
        public const string Model_97 = "G000T4";
        public const string Model_98 = "G000T5";
        /// <summary>
        /// Model_95 to Model_99 continue the 10th Generation Paperwhite group after Model_81 and
        /// Model_82; each of these labels also exists in Names with that model's text.
        /// </summary>
        public const string Model_99 = "G000T7";

        // Kindle (10th Generation), 2019
        public const string Model_115 = "G090VB";

        // Kindle Oasis (10th Generation), 2019
        public const string Model_90 = "G000WQ";
        /// <summary>
        /// Names.Model_90 to Model_94 hold "Kindle Oasis (10th Generation)", the same model as this
        /// heading, so these five labels agree across both classes.
        /// </summary>
        public const string Model_91 = "G000WP";
        public const string Model_92 = "G000WN";
        public const string Model_93 = "G000WM";
        public const string Model_94 = "G000WL";

        // No serial prefix is known for these lines' models; a value starting with '?' matches no
        // serial number, so the reader can only be picked by hand.
        public const string T1_2 = "?T1_2?";
        /// <summary>
        /// Each placeholder is its own identifier wrapped in question marks. This keeps every
        /// placeholder distinct from the others and from the real prefixes, none of which contains
        /// '?'.
        /// </summary>
        public const string KS_2 = "?KS_2?";
        public const string Fire_1 = "?Fire_1?";
        public const string Fire_8B = "?Fire_8B?";
        public const string Fire_4 = "?Fire_4?";
        public const string Fire_9 = "?Fire_9?";
        public const string Fire_5 = "?Fire_5?";
        public const string Fire_7 = "?Fire_7?";
        public const string Fire_13 = "?Fire_13?";
        public const string Fire_7c = "?Fire_7c?";
        public const string Model_60 = "?Model_60?";
        public const string Model_110 = "?Model_110?";
        public const string K3_2 = "?K3_2?";
        public const string T1_5 = "?T1_5?";
        public const string KO_3 = "?KO_3?";
        public const string KS_1 = "?KS_1?";
        /// <summary>
        /// None of the Fire_ placeholder labels has a Names constant with the same identifier.
        /// </summary>
        public const string Fire_2 = "?Fire_2?";
        public const string Fire_3 = "?Fire_3?";
        public const string Model_87 = "?Model_87?";
        /// <summary>
        /// Model_100 to Model_107 are all placeholders; their Names constants all hold "Kindle (1st
        /// Generation)".
        /// </summary>
        public const string Model_100 = "?Model_100?";
        public const string Model_101 = "?Model_101?";
        public const string Model_102 = "?Model_102?";
        public const string Model_103 = "?Model_103?";
        public const string Model_104 = "?Model_104?";
        public const string Model_105 = "?Model_105?";
        public const string Model_106 = "?Model_106?";
        public const string Model_107 = "?Model_107?";
        /// <summary>
        /// Names.Model_109 holds "Kindle Paperwhite (6th Generation)", the model for which
        /// Model_108 has a real prefix.
        /// </summary>
        public const string Model_109 = "?Model_109?";
        public const string Model_113 = "?Model_113?";
        public const string Model_114 = "?Model_114?";
    }

    /// <summary>Model names, grouped by model; several labels may name the same model.</summary>
    public static class Names
    {
        // Models released in 2007
        public const string Kindle_T1 = "Kindle (1st Generation)";
        /// <summary>
        /// Eight Model_ labels repeat the text of Kindle_T1. Because the values are equal, a name
        /// alone cannot tell which label produced it.
        /// </summary>
        public const string Model_100 = "Kindle (1st Generation)";
        public const string Model_101 = "Kindle (1st Generation)";
        public const string Model_102 = "Kindle (1st Generation)";
        public const string Model_103 = "Kindle (1st Generation)";
        public const string Model_104 = "Kindle (1st Generation)";
        public const string Model_105 = "Kindle (1st Generation)";
        public const string Model_106 = "Kindle (1st Generation)";
        public const string Model_107 = "Kindle (1st Generation)";

        // Models released in 2009
        public const string Kindle_K2 = "Kindle (2nd Generation)";
        /// <summary>
        /// The text, not the label, is what the model is called: Kindle_Keyboard yields "Kindle
        /// (2nd Generation)", the same text as Kindle_K2.
        /// </summary>
        public const string Kindle_Keyboard = "Kindle (2nd Generation)";
        public const string Kindle_DX = "Kindle DX";

        // Models released in 2010
        public const string Kindle_ST1_3E = "Kindle DX International";
        /// <summary>
        /// Four labels in this block, Kindle_Touch and Kindle_ST1_38 to Kindle_ST1_3B, hold the
        /// same Keyboard text.
        /// </summary>
        public const string Kindle_Touch = "Kindle Keyboard (3rd Generation)";
        public const string Kindle_ST1_37 = "Kindle DX Graphite";
        public const string Kindle_ST1_38 = "Kindle Keyboard (3rd Generation)";
        public const string Kindle_ST1_39 = "Kindle Keyboard (3rd Generation)";
        public const string Kindle_ST1_3B = "Kindle Keyboard (3rd Generation)";

        // Models released in 2011
        public const string Kindle_ST1_3F = "Kindle (4th Generation)";
        public const string Kindle_ST1_40 = "Kindle Touch (4th Generation)";
        public const string Kindle_ST1_41 = "Kindle Touch (4th Generation)";
        public const string Kindle_ST1_42 = "Kindle Touch (4th Generation)";

        // Models released in 2012
        public const string Kindle_T1_4 = "Kindle (5th Generation)";
        /// <summary>
        /// Kindle_ST1_43's text matches the heading under which Prefixes.ST1_43 sits, the 5th
        /// Generation Paperwhite.
        /// </summary>
        public const string Kindle_ST1_43 = "Kindle Paperwhite (5th Generation)";
        public const string Kindle_T1_3 = "Kindle Paperwhite (5th Generation)";
        public const string Kindle_T1_5 = "Kindle Paperwhite (5th Generation)";
        public const string Kindle_T1_5C = "Kindle Paperwhite (5th Generation)";
        public const string Kindle_T1_5E = "Kindle Paperwhite (5th Generation)";
        public const string Kindle_T1_5B = "Kindle Fire HD 7 (2nd Generation)";

        // Models released in 2013
        public const string Kindle_T1_5F = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_T1_6 = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_T1_7 = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_2019 = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_Paperwhite = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_Paperwhite_4G_Wi = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_Paperwhite_4 = "Kindle Paperwhite (6th Generation)";
        public const string Model_108 = "Kindle Paperwhite (6th Generation)";
        public const string Model_109 = "Kindle Paperwhite (6th Generation)";
        /// <summary>
        /// Ten labels in a row, from Kindle_T1_5F to Kindle_Voyage, hold the same 6th Generation
        /// Paperwhite text.
        /// </summary>
        public const string Kindle_Voyage = "Kindle Paperwhite (6th Generation)";
        public const string Kindle_Fire = "Kindle Fire HD (3rd Generation)";
        public const string Kindle_Voyage_2 = "Kindle Fire HDX 7 (3rd Generation)";
        public const string Model_110 = "Kindle Fire HDX 7 (3rd Generation)";
        public const string Kindle_Oasis = "Kindle Fire HDX 7 (3rd Generation)";
        /// <summary>
        /// Kindle_Oasis_3 is the only label holding the HDX 8.9 (3rd Generation) text; the three
        /// labels above it share the HDX 7 text.
        /// </summary>
        public const string Kindle_Oasis_3 = "Kindle Fire HDX 8.9 (3rd Generation)";

        // Models released in 2014
        public const string Kindle_Fire_HD_7 = "Kindle (7th Generation)";
        public const string Model_111 = "Kindle (7th Generation)";
        public const string Kindle_Fire_HD_8_9 = "Kindle Voyage (7th Generation)";
        public const string Kindle_Fire_HD_8_9_2 = "Kindle Voyage (7th Generation)";
        public const string Kindle_Fire_HDX_8_9_2 = "Kindle Voyage (7th Generation)";
        public const string Kindle_Fire_HD_HDX_2015 = "Fire HD 6 (4th Generation)";
        public const string Kindle_Fire_HDX_8_9_3 = "Fire HD 7 (4th Generation)";
        public const string Kindle_Fire_HD_HDX_8_9_2014 = "Fire HDX 8.9 (4th Generation)";

        // Models released in 2015
        public const string Kindle_Fire_HDX_8_9_3T = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HD_HDX_2016 = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HDX_8_9_4T = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HDX_8_9_4 = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HDX_8_9_4P = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HD_HDX_2017 = "Kindle Paperwhite (7th Generation)";
        public const string Kindle_Fire_HD_10_7 = "Kindle Paperwhite (7th Generation)";
        /// <summary>
        /// Counting Model_112 just below, nine labels share the 7th Generation Paperwhite text.
        /// </summary>
        public const string Kindle_Fire_HD_10_7P = "Kindle Paperwhite (7th Generation)";
        // Also named by a 2016 line: the 7th generation was sold in white from 2016.
        public const string Model_112 = "Kindle Paperwhite (7th Generation)";

        // Models released in 2016
        public const string Kindle_Fire_HD_HDX_2019 = "Kindle Paperwhite Manga Model (7th Generation)";
        public const string Model_72 = "Kindle Paperwhite Manga Model (7th Generation)";
        /// <summary>
        /// Model_87 and Model_83 to Model_89 hold the 8th Generation Oasis text. Prefixes.Model_87
        /// is a placeholder, so only the other six have serial prefixes.
        /// </summary>
        public const string Model_87 = "Kindle Oasis (8th Generation)";
        public const string Model_83 = "Kindle Oasis (8th Generation)";
        public const string Model_84 = "Kindle Oasis (8th Generation)";
        public const string Model_85 = "Kindle Oasis (8th Generation)";
        public const string Model_86 = "Kindle Oasis (8th Generation)";
        public const string Model_88 = "Kindle Oasis (8th Generation)";
        public const string Model_89 = "Kindle Oasis (8th Generation)";
        public const string Kindle_Fire_HD_HDX_2018 = "Kindle (8th Generation)";

        // Models released in 2017
        public const string Model_73 = "Kindle Oasis (9th Generation)";
        public const string Model_74 = "Kindle Oasis (9th Generation)";
        public const string Model_75 = "Kindle Oasis (9th Generation)";
        public const string Model_76 = "Kindle Oasis (9th Generation)";
        public const string Model_77 = "Kindle Oasis (9th Generation)";
        public const string Model_78 = "Kindle Oasis (9th Generation)";
        public const string Model_79 = "Kindle Oasis (9th Generation)";
        public const string Model_80 = "Kindle Oasis (9th Generation)";

        // Models released in 2018
        public const string Model_81 = "Kindle Paperwhite (10th Generation)";
        public const string Model_82 = "Kindle Paperwhite (10th Generation)";
        public const string Model_95 = "Kindle Paperwhite (10th Generation)";
        public const string Model_96 = "Kindle Paperwhite (10th Generation)";
        public const string Model_97 = "Kindle Paperwhite (10th Generation)";
        public const string Model_98 = "Kindle Paperwhite (10th Generation)";
        public const string Model_99 = "Kindle Paperwhite (10th Generation)";

        // Models released in 2019
        public const string Model_115 = "Kindle (10th Generation)";
        /// <summary>
        /// Model_114 repeats Model_115's text. Prefixes.Model_114 is a placeholder, so G090VB is
        /// the only serial start for this model.
        /// </summary>
        public const string Model_114 = "Kindle (10th Generation)";
        public const string Model_90 = "Kindle Oasis (10th Generation)";
        public const string Model_91 = "Kindle Oasis (10th Generation)";
        public const string Model_92 = "Kindle Oasis (10th Generation)";
        public const string Model_93 = "Kindle Oasis (10th Generation)";
        public const string Model_94 = "Kindle Oasis (10th Generation)";
    }

    /// <summary>Release years, as plain text.</summary>
    public static class Years
    {
        /// <summary>
        /// Every value has four digits, so ordinal string order matches numeric order; for example,
        /// "2009" sorts before "2010".
        /// </summary>
        public const string Y2007 = "2007";
        /// <summary>
        /// There is no 2008 constant; the years go from 2007 straight to 2009, as the group
        /// headings in the other classes do.
        /// </summary>
        public const string Y2009 = "2009";
        public const string Y2010 = "2010";
        public const string Y2011 = "2011";
        public const string Y2012 = "2012";
        public const string Y2013 = "2013";
        public const string Y2014 = "2014";
        public const string Y2015 = "2015";
        public const string Y2016 = "2016";
        public const string Y2017 = "2017";
        public const string Y2018 = "2018";
        public const string Y2019 = "2019";
    }

    /// <summary>Picture file names under Resources/EReaders/, joined to <see cref="MESSAGES.RES_KEY"/>.</summary>
    public static class ImageNames
    {
        /// <summary>
        /// Names are lower case and end in .png. Because RES_KEY ends in a slash, RES_KEY +
        /// Kindle_T1 ends in Resources/EReaders/kindle_t1.png.
        /// </summary>
        public const string Kindle_T1 = "kindle_t1.png";
        public const string Kindle_K2 = "kindle_k2.png";
        public const string Kindle_Keyboard = "kindle_keyboard.png";
        public const string Kindle_DX = "kindle_dx.png";
        public const string Kindle_Touch = "kindle_touch.png";
        public const string Kindle_ST1_37 = "kindle_st1_37.png";
        public const string Kindle_ST1_38 = "kindle_st1_38.png";
        public const string Kindle_ST1_40 = "kindle_st1_40.png";
        public const string Kindle_ST1_41 = "kindle_st1_41.png";
        public const string Kindle_ST1_42 = "kindle_st1_42.png";
        public const string Kindle_T1_3 = "kindle_t1_3.png";
        public const string Kindle_T1_5 = "kindle_t1_5.png";
        public const string Kindle_2019 = "kindle_2019.png";
        public const string Kindle_Paperwhite = "kindle_paperwhite.png";
        /// <summary>
        /// Paperwhite pictures come in four variants: one without a suffix and three with the
        /// suffixes _2 to _4.
        /// </summary>
        public const string Kindle_Paperwhite_2 = "kindle_paperwhite_2.png";
        public const string Kindle_Paperwhite_3 = "kindle_paperwhite_3.png";
        public const string Kindle_Paperwhite_4 = "kindle_paperwhite_4.png";
        public const string Kindle_Voyage = "kindle_voyage.png";
        public const string Kindle_Oasis = "kindle_oasis.png";
        /// <summary>
        /// Oasis pictures come in three variants: plain, _2 and _chrome.
        /// </summary>
        public const string Kindle_Oasis_2 = "kindle_oasis_2.png";
        public const string Kindle_Oasis_Chrome = "kindle_oasis_chrome.png";
        public const string Kindle_Fire = "kindle_fire.png";
        public const string Kindle_Fire_HD_7 = "kindle_fire_hd_7.png";
        public const string Kindle_Fire_HD_8 = "kindle_fire_hd_8.png";
        public const string Kindle_Fire_HD_8_2 = "kindle_fire_hd_8_2.png";
        /// <summary>
        /// Among the Model_ labels, only Model_111, Model_112 and Model_115 have a picture of their
        /// own here.
        /// </summary>
        public const string Model_111 = "model_111.png";
        public const string Model_112 = "model_112.png";
        public const string Model_115 = "model_115.png";
    }

    /// <summary>Fixed texts of the repository.</summary>
    public static class MESSAGES
    {
        // Pack URI of the e-reader pictures in this assembly; an image name is appended to it.
        public const string RES_KEY = "pack://application:,,,/Kindlian.Core;component/Resources/EReaders/";

        // Name given to a collection created with a blank name.
        public const string DEFAULT_COLLECTION = "My collection";
    }
}
