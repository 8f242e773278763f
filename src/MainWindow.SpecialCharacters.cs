/*
 * Rewrites a text in place by running one of two fixed chains of string replacements, each search
 * and replacement value taken from StringTable by number. Which chain runs is decided once, before
 * any replacement. If either of two entries occurs anywhere in the text, ignoring case, the first
 * chain runs, but only when a third entry also occurs. Otherwise the second chain runs, but only
 * when its own marker entry occurs. Each replacement acts on the result of the previous ones, and
 * any exception ends the work silently, leaving whatever the completed steps produced.
 */
using System;
using System.Windows.Forms;

namespace MBOXConverterWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Takes the text by ref and assigns each intermediate result back to it, so the caller's
        /// variable changes step by step rather than once at the end. A null text makes the first
        /// IndexOf throw; that exception is swallowed and the variable stays null. Text that meets
        /// neither branch's conditions comes back untouched, as the same reference. There is no
        /// return value, so a caller cannot tell whether any rule applied or whether the run
        /// stopped early.
        /// </summary>
        private void NormalizeSpecialCharacters(ref string text)
        {
            // Everything sits inside this try, including the StringTable lookups. A failing
            // lookup, or a Replace that rejects its arguments (String.Replace throws on a null or
            // empty search value), therefore stops the chain at that step. Because text was
            // already reassigned for each earlier step, the caller keeps a partly converted
            // string, not the original.
            try
            {
                // This test is ordinal and ignores case, while the inner test below and every
                // Replace call are case-sensitive. A text whose marker appears only in another
                // case still enters this branch, but the replacements then match only the exact
                // spellings stored in the table. Once either entry is found, the else branch is
                // ruled out for this call, even if the inner test fails.
                if (text.IndexOf(StringTable.Get(31371), 0,
                    System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                    text.IndexOf(StringTable.Get(31392), 0,
                    System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // With no comparison argument, this IndexOf compares by the current culture.
                    // When it finds nothing, the method ends with text unchanged. The outer test
                    // has already chosen this branch, so the second chain gets no chance to run.
                    if (text.IndexOf(StringTable.Get(31403), 0) >= 0)
                    {
                        // The first step of this chain deletes every occurrence of an entry. Each
                        // later Replace works on the string left by the ones before it, so moving
                        // a rule can change the outcome whenever one rule's output contains
                        // another rule's search value. For example, if one rule turns X into Y and
                        // a later rule turns Y into Z, an X in the input ends as Z. Swap the two
                        // rules and it ends as Y.
                        text = text.Replace(StringTable.Get(31406), "");
                        text = text.Replace(StringTable.Get(31419),
                            StringTable.Get(31432));
                        text = text.Replace(StringTable.Get(31435),
                            StringTable.Get(31448));
                        text = text.Replace(StringTable.Get(31451),
                            StringTable.Get(31464));
                        text = text.Replace(StringTable.Get(31467),
                            StringTable.Get(31480));
                        text = text.Replace(StringTable.Get(31483),
                            StringTable.Get(31496));
                        text = text.Replace(StringTable.Get(31499),
                            StringTable.Get(31512));
                        text = text.Replace(StringTable.Get(31515),
                            StringTable.Get(31528));
                        text = text.Replace(StringTable.Get(31531),
                            StringTable.Get(31544));
                        text = text.Replace(StringTable.Get(31547),
                            StringTable.Get(31560));
                        text = text.Replace(StringTable.Get(31563),
                            StringTable.Get(31576));
                        text = text.Replace(StringTable.Get(31579),
                            StringTable.Get(31592));
                        text = text.Replace(StringTable.Get(31595),
                            StringTable.Get(31608));
                        text = text.Replace(StringTable.Get(31611), "");
                        text = text.Replace(StringTable.Get(31624),
                            StringTable.Get(31637));
                        text = text.Replace(StringTable.Get(31640),
                            StringTable.Get(31653));
                        text = text.Replace(StringTable.Get(31656),
                            StringTable.Get(31669));
                        text = text.Replace(StringTable.Get(31672),
                            StringTable.Get(31685));
                        text = text.Replace(StringTable.Get(31688),
                            StringTable.Get(31701));
                        text = text.Replace(StringTable.Get(31704),
                            StringTable.Get(31717));
                        text = text.Replace(StringTable.Get(31720),
                            StringTable.Get(31733));
                        text = text.Replace(StringTable.Get(31736),
                            StringTable.Get(31749));
                        // Each call scans the whole current string and builds a new one when it
                        // finds a match. The chain therefore costs roughly one full pass over the
                        // text per rule, about a hundred passes in this branch, and about as many
                        // in the other.
                        text = text.Replace(StringTable.Get(31752),
                            StringTable.Get(31765));
                        text = text.Replace(StringTable.Get(31768),
                            StringTable.Get(31781));
                        text = text.Replace(StringTable.Get(31784),
                            StringTable.Get(31797));
                        text = text.Replace(StringTable.Get(31800),
                            StringTable.Get(31813));
                        text = text.Replace(StringTable.Get(31816),
                            StringTable.Get(31829));
                        text = text.Replace(StringTable.Get(31832),
                            StringTable.Get(31845));
                        text = text.Replace(StringTable.Get(31848),
                            StringTable.Get(31861));
                        text = text.Replace(StringTable.Get(31864),
                            StringTable.Get(31877));
                        text = text.Replace(StringTable.Get(31880),
                            StringTable.Get(31893));
                        text = text.Replace(StringTable.Get(31896),
                            StringTable.Get(31909));
                        text = text.Replace(StringTable.Get(31912),
                            StringTable.Get(31925));
                        text = text.Replace(StringTable.Get(31928),
                            StringTable.Get(31941));
                        text = text.Replace(StringTable.Get(31944),
                            StringTable.Get(31957));
                        text = text.Replace(StringTable.Get(31960),
                            StringTable.Get(31973));
                        text = text.Replace(StringTable.Get(31976),
                            StringTable.Get(31989));
                        text = text.Replace(StringTable.Get(31992),
                            StringTable.Get(32005));
                        text = text.Replace(StringTable.Get(32008),
                            StringTable.Get(32021));
                        text = text.Replace(StringTable.Get(32024),
                            StringTable.Get(32037));
                        text = text.Replace(StringTable.Get(32040),
                            StringTable.Get(32053));
                        text = text.Replace(StringTable.Get(32056),
                            StringTable.Get(32069));
                        text = text.Replace(StringTable.Get(32072),
                            StringTable.Get(32085));
                        text = text.Replace(StringTable.Get(32088),
                            StringTable.Get(32101));
                        text = text.Replace(StringTable.Get(32104),
                            StringTable.Get(32117));
                        text = text.Replace(StringTable.Get(32120),
                            StringTable.Get(32133));
                        text = text.Replace(StringTable.Get(32136),
                            StringTable.Get(32149));
                        text = text.Replace(StringTable.Get(32152),
                            StringTable.Get(32165));
                        text = text.Replace(StringTable.Get(32168),
                            StringTable.Get(32181));
                        // From here on, most outputs of this chain are entries that the second
                        // chain also produces from different inputs. Entry 32197, for one, is
                        // written here from 32184 and in the else branch from 32991. Editing one
                        // of these shared output entries in StringTable changes the results of
                        // both branches.
                        text = text.Replace(StringTable.Get(32184),
                            StringTable.Get(32197));
                        text = text.Replace(StringTable.Get(32200),
                            StringTable.Get(32213));
                        text = text.Replace(StringTable.Get(32216),
                            StringTable.Get(32229));
                        text = text.Replace(StringTable.Get(32232),
                            StringTable.Get(32245));
                        text = text.Replace(StringTable.Get(32248),
                            StringTable.Get(32261));
                        text = text.Replace(StringTable.Get(32264),
                            StringTable.Get(32277));
                        // A deletion in the middle of the mapped run. The steps after it see the
                        // shortened text, so a match that spans the removed part can only appear
                        // from this point on.
                        text = text.Replace(StringTable.Get(32280), "");
                        text = text.Replace(StringTable.Get(32293),
                            StringTable.Get(32306));
                        text = text.Replace(StringTable.Get(32309),
                            StringTable.Get(32322));
                        text = text.Replace(StringTable.Get(32325),
                            StringTable.Get(32338));
                        text = text.Replace(StringTable.Get(32341),
                            StringTable.Get(32354));
                        text = text.Replace(StringTable.Get(32357),
                            StringTable.Get(32370));
                        text = text.Replace(StringTable.Get(32373),
                            StringTable.Get(32386));
                        text = text.Replace(StringTable.Get(32389),
                            StringTable.Get(32402));
                        text = text.Replace(StringTable.Get(32405),
                            StringTable.Get(32418));
                        text = text.Replace(StringTable.Get(32421),
                            StringTable.Get(32434));
                        text = text.Replace(StringTable.Get(32437),
                            StringTable.Get(32450));
                        text = text.Replace(StringTable.Get(32453),
                            StringTable.Get(32466));
                        text = text.Replace(StringTable.Get(32469),
                            StringTable.Get(32482));
                        text = text.Replace(StringTable.Get(32485),
                            StringTable.Get(32498));
                        text = text.Replace(StringTable.Get(32501),
                            StringTable.Get(32514));
                        text = text.Replace(StringTable.Get(32517),
                            StringTable.Get(32530));
                        text = text.Replace(StringTable.Get(32533),
                            StringTable.Get(32546));
                        text = text.Replace(StringTable.Get(32549),
                            StringTable.Get(32562));
                        text = text.Replace(StringTable.Get(32565),
                            StringTable.Get(32578));
                        text = text.Replace(StringTable.Get(32581),
                            StringTable.Get(32594));
                        text = text.Replace(StringTable.Get(32597),
                            StringTable.Get(32610));
                        text = text.Replace(StringTable.Get(32613),
                            StringTable.Get(32626));
                        text = text.Replace(StringTable.Get(32629),
                            StringTable.Get(32642));
                        text = text.Replace(StringTable.Get(32645),
                            StringTable.Get(32658));
                        text = text.Replace(StringTable.Get(32661),
                            StringTable.Get(32674));
                        text = text.Replace(StringTable.Get(32677),
                            StringTable.Get(32690));
                        text = text.Replace(StringTable.Get(32693),
                            StringTable.Get(32706));
                        text = text.Replace(StringTable.Get(32709),
                            StringTable.Get(32722));
                        text = text.Replace(StringTable.Get(32725),
                            StringTable.Get(32738));
                        text = text.Replace(StringTable.Get(32741),
                            StringTable.Get(32754));
                        text = text.Replace(StringTable.Get(32757),
                            StringTable.Get(32770));
                        text = text.Replace(StringTable.Get(32773),
                            StringTable.Get(32786));
                        text = text.Replace(StringTable.Get(32789),
                            StringTable.Get(32802));
                        text = text.Replace(StringTable.Get(32805),
                            StringTable.Get(32818));
                        text = text.Replace(StringTable.Get(32821),
                            StringTable.Get(32834));
                        text = text.Replace(StringTable.Get(32837),
                            StringTable.Get(32850));
                        text = text.Replace(StringTable.Get(32853),
                            StringTable.Get(32866));
                        text = text.Replace(StringTable.Get(32869),
                            StringTable.Get(32882));
                        text = text.Replace(StringTable.Get(32885),
                            StringTable.Get(32898));
                        text = text.Replace(StringTable.Get(32901),
                            StringTable.Get(32914));
                        text = text.Replace(StringTable.Get(32917),
                            StringTable.Get(32930));
                        text = text.Replace(StringTable.Get(32933),
                            StringTable.Get(32952));
                        text = text.Replace(StringTable.Get(32955), "");
                        // Entry 32974 is deleted here, yet the second chain writes that same entry
                        // as the replacement for 32980 and 33310. If text converted by the second
                        // chain were passed through this method again, those values would be
                        // removed here, but only if the text also passed this branch's marker
                        // tests.
                        text = text.Replace(StringTable.Get(32974), "");
                        // This runs last, after every deletion, so it can also match occurrences
                        // of entry 4781 formed by text joined through those deletions. The second
                        // chain produces entry 4781 (from 33781). Text handled there and later
                        // reprocessed through this branch would therefore see it turned into entry
                        // 27666.
                        text = text.Replace(StringTable.Get(4781),
                            StringTable.Get(27666));
                    }
                }
                else
                {
                    // Like the inner check of the first branch, a marker at position 0 counts.
                    // This overload also compares by the current culture rather than ordinally.
                    if (text.IndexOf(StringTable.Get(32977), 0) >= 0)
                    {
                        // The second chain opens by mapping onto entry 32974, the entry the first
                        // chain deletes in its final steps.
                        text = text.Replace(StringTable.Get(32980),
                            StringTable.Get(32974));
                        // From here through the mapping onto 32930, most steps map an input entry
                        // of their own onto an output entry of the first chain (32197, 32213, and
                        // so on). They mostly follow the order in which those outputs appear
                        // there, so both branches converge on one set of results.
                        text = text.Replace(StringTable.Get(32991),
                            StringTable.Get(32197));
                        text = text.Replace(StringTable.Get(33002),
                            StringTable.Get(32213));
                        text = text.Replace(StringTable.Get(33013),
                            StringTable.Get(32229));
                        text = text.Replace(StringTable.Get(33024),
                            StringTable.Get(32245));
                        text = text.Replace(StringTable.Get(33035),
                            StringTable.Get(32261));
                        text = text.Replace(StringTable.Get(33046),
                            StringTable.Get(32277));
                        text = text.Replace(StringTable.Get(33057),
                            StringTable.Get(32306));
                        text = text.Replace(StringTable.Get(33068),
                            StringTable.Get(32322));
                        text = text.Replace(StringTable.Get(33079),
                            StringTable.Get(32338));
                        text = text.Replace(StringTable.Get(33090),
                            StringTable.Get(32354));
                        text = text.Replace(StringTable.Get(33101),
                            StringTable.Get(32370));
                        // A removal inside the converging run; the steps after it resume mapping
                        // onto first-chain outputs.
                        text = text.Replace(StringTable.Get(33112), "");
                        text = text.Replace(StringTable.Get(33123),
                            StringTable.Get(32434));
                        text = text.Replace(StringTable.Get(33134),
                            StringTable.Get(32450));
                        text = text.Replace(StringTable.Get(33145),
                            StringTable.Get(32466));
                        text = text.Replace(StringTable.Get(33156),
                            StringTable.Get(32482));
                        text = text.Replace(StringTable.Get(33167),
                            StringTable.Get(32498));
                        text = text.Replace(StringTable.Get(33178),
                            StringTable.Get(32514));
                        text = text.Replace(StringTable.Get(33189), "");
                        text = text.Replace(StringTable.Get(33200),
                            StringTable.Get(32546));
                        text = text.Replace(StringTable.Get(33211),
                            StringTable.Get(32562));
                        text = text.Replace(StringTable.Get(33222),
                            StringTable.Get(32069));
                        text = text.Replace(StringTable.Get(33233),
                            StringTable.Get(32578));
                        text = text.Replace(StringTable.Get(33244),
                            StringTable.Get(32594));
                        text = text.Replace(StringTable.Get(33255),
                            StringTable.Get(32610));
                        text = text.Replace(StringTable.Get(33266),
                            StringTable.Get(32626));
                        text = text.Replace(StringTable.Get(33277),
                            StringTable.Get(32642));
                        text = text.Replace(StringTable.Get(33288),
                            StringTable.Get(32658));
                        text = text.Replace(StringTable.Get(33299),
                            StringTable.Get(32674));
                        // A second input that also ends as entry 32974, alongside the first step
                        // of this chain.
                        text = text.Replace(StringTable.Get(33310),
                            StringTable.Get(32974));
                        text = text.Replace(StringTable.Get(33321),
                            StringTable.Get(32706));
                        text = text.Replace(StringTable.Get(33332),
                            StringTable.Get(32722));
                        text = text.Replace(StringTable.Get(33343),
                            StringTable.Get(32738));
                        text = text.Replace(StringTable.Get(33354),
                            StringTable.Get(32754));
                        text = text.Replace(StringTable.Get(33365),
                            StringTable.Get(32770));
                        text = text.Replace(StringTable.Get(33376),
                            StringTable.Get(32786));
                        text = text.Replace(StringTable.Get(33387), "");
                        text = text.Replace(StringTable.Get(33398),
                            StringTable.Get(32818));
                        text = text.Replace(StringTable.Get(33409),
                            StringTable.Get(32834));
                        text = text.Replace(StringTable.Get(33420),
                            StringTable.Get(32850));
                        text = text.Replace(StringTable.Get(33431),
                            StringTable.Get(32866));
                        text = text.Replace(StringTable.Get(33442),
                            StringTable.Get(32882));
                        text = text.Replace(StringTable.Get(33453),
                            StringTable.Get(32930));
                        // A run of deletions, broken only by a few mappings, in which these inputs
                        // are dropped from the text outright. Each removal joins the surrounding
                        // text, so the order of the later rules still matters here.
                        text = text.Replace(StringTable.Get(33464), "");
                        text = text.Replace(StringTable.Get(33475), "");
                        text = text.Replace(StringTable.Get(33486), "");
                        text = text.Replace(StringTable.Get(33497), "");
                        text = text.Replace(StringTable.Get(33508), "");
                        text = text.Replace(StringTable.Get(33519), "");
                        text = text.Replace(StringTable.Get(33530), "");
                        // Output entry 31576 is also produced early in the first chain, so inputs
                        // from both branches can end up identical here too.
                        text = text.Replace(StringTable.Get(33541),
                            StringTable.Get(31576));
                        text = text.Replace(StringTable.Get(33552), "");
                        text = text.Replace(StringTable.Get(33563), "");
                        text = text.Replace(StringTable.Get(33574),
                            StringTable.Get(17034));
                        text = text.Replace(StringTable.Get(33585), "");
                        text = text.Replace(StringTable.Get(33596), "");
                        text = text.Replace(StringTable.Get(33607), "");
                        text = text.Replace(StringTable.Get(33618), "");
                        text = text.Replace(StringTable.Get(33629), "");
                        text = text.Replace(StringTable.Get(33640), "");
                        text = text.Replace(StringTable.Get(33651), "");
                        text = text.Replace(StringTable.Get(33662), "");
                        text = text.Replace(StringTable.Get(33673), "");
                        // Maps onto entry 31829, which the first chain also produces.
                        text = text.Replace(StringTable.Get(33684),
                            StringTable.Get(31829));
                        text = text.Replace(StringTable.Get(33695), "");
                        text = text.Replace(StringTable.Get(33706), "");
                        text = text.Replace(StringTable.Get(33717), "");
                        // From this step to the end, most outputs are entries the first chain
                        // never writes, so these rules apply only to texts carrying this branch's
                        // marker.
                        text = text.Replace(StringTable.Get(33728),
                            StringTable.Get(33739));
                        text = text.Replace(StringTable.Get(33742),
                            StringTable.Get(4778));
                        text = text.Replace(StringTable.Get(33753),
                            StringTable.Get(33764));
                        text = text.Replace(StringTable.Get(33767),
                            StringTable.Get(33778));
                        // Produces entry 4781, which the first chain uses as a search value in its
                        // last step rather than as an output.
                        text = text.Replace(StringTable.Get(33781),
                            StringTable.Get(4781));
                        text = text.Replace(StringTable.Get(33792),
                            StringTable.Get(33803));
                        text = text.Replace(StringTable.Get(33808),
                            StringTable.Get(33819));
                        text = text.Replace(StringTable.Get(33822),
                            StringTable.Get(33833));
                        text = text.Replace(StringTable.Get(33836),
                            StringTable.Get(33847));
                        text = text.Replace(StringTable.Get(33850),
                            StringTable.Get(33861));
                        text = text.Replace(StringTable.Get(33864),
                            StringTable.Get(33875));
                        // Writes entry 32977, the same entry this branch tested for before
                        // starting. The test is not repeated, so this has no effect within the
                        // current call. A later call on the result would take this branch again,
                        // provided neither of the first branch's outer markers is present.
                        text = text.Replace(StringTable.Get(33878),
                            StringTable.Get(32977));
                        text = text.Replace(StringTable.Get(33889),
                            StringTable.Get(33900));
                        text = text.Replace(StringTable.Get(33903),
                            StringTable.Get(33914));
                        text = text.Replace(StringTable.Get(33917),
                            StringTable.Get(33928));
                        // Writes entry 31403, the first chain's inner marker. On a later call, the
                        // first chain would run on this output only if one of its two outer
                        // markers were present as well.
                        text = text.Replace(StringTable.Get(33931),
                            StringTable.Get(31403));
                        text = text.Replace(StringTable.Get(33942),
                            StringTable.Get(33953));
                        text = text.Replace(StringTable.Get(33956),
                            StringTable.Get(33967));
                        text = text.Replace(StringTable.Get(33970),
                            StringTable.Get(33981));
                        text = text.Replace(StringTable.Get(33984),
                            StringTable.Get(33995));
                        text = text.Replace(StringTable.Get(33998), "");
                        text = text.Replace(StringTable.Get(34009),
                            StringTable.Get(34020));
                        text = text.Replace(StringTable.Get(34023),
                            StringTable.Get(34034));
                        // Output entries 31941 here, and 32133 and 32386 further down, are also
                        // first-chain outputs, so these late rules converge with that chain as
                        // well.
                        text = text.Replace(StringTable.Get(34037),
                            StringTable.Get(31941));
                        text = text.Replace(StringTable.Get(34048),
                            StringTable.Get(34059));
                        text = text.Replace(StringTable.Get(34062),
                            StringTable.Get(34073));
                        text = text.Replace(StringTable.Get(34076),
                            StringTable.Get(34087));
                        text = text.Replace(StringTable.Get(34090),
                            StringTable.Get(34101));
                        text = text.Replace(StringTable.Get(34104),
                            StringTable.Get(34115));
                        text = text.Replace(StringTable.Get(34118),
                            StringTable.Get(32133));
                        text = text.Replace(StringTable.Get(33277),
                            StringTable.Get(32642));
                        text = text.Replace(StringTable.Get(34129),
                            StringTable.Get(34140));
                        text = text.Replace(StringTable.Get(34143),
                            StringTable.Get(34154));
                        text = text.Replace(StringTable.Get(34157),
                            StringTable.Get(34168));
                        text = text.Replace(StringTable.Get(34171),
                            StringTable.Get(34182));
                        text = text.Replace(StringTable.Get(34185),
                            StringTable.Get(34196));
                        text = text.Replace(StringTable.Get(34199),
                            StringTable.Get(34210));
                        text = text.Replace(StringTable.Get(34213),
                            StringTable.Get(34224));
                        text = text.Replace(StringTable.Get(34227),
                            StringTable.Get(34238));
                        text = text.Replace(StringTable.Get(34241),
                            StringTable.Get(34252));
                        text = text.Replace(StringTable.Get(34255),
                            StringTable.Get(34266));
                        text = text.Replace(StringTable.Get(34269),
                            StringTable.Get(32386));
                        // These are the closing steps of the second chain. No check follows to
                        // confirm that anything changed, so the caller sees only the final value
                        // through the ref parameter.
                        text = text.Replace(StringTable.Get(34280),
                            StringTable.Get(34291));
                        text = text.Replace(StringTable.Get(34009),
                            StringTable.Get(34020));
                    }
                }
            }
            catch
            {
            }
        }
    }
}
