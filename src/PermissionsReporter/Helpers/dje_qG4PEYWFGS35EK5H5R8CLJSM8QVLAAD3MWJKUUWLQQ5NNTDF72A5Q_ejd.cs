/*
 * Builds a fresh table that maps integer codes to iz entries, reading its data from a single du
 * argument. For each listed member of du, the method calls aea() to get the key, then stores that
 * same member with a fixed handler in a new iz entry. The entries are added one after another in a
 * single pass, and the finished dictionary is handed back to the caller. Lookups in the result
 * succeed only for codes produced by the members named in the method. No static state is read or
 * written, so separate calls do not affect each other.
 */
using System.Collections.Generic;

namespace PermissionsReporter.Helpers;

internal sealed partial class dje_qG4PEYWFGS35EK5H5R8CLJSM8QVLAAD3MWJKUUWLQQ5NNTDF72A5Q_ejd
{
    /// <summary>
    /// Builds the lookup from code to entry for every known item in the given set. Each key is the
    /// item's aea() value, and each value pairs an item with the routine that handles it. The
    /// method keeps no state and returns a new dictionary on each call.
    /// </summary>
    private static Dictionary<int, iz> bxn(du from)
    {
        // The capacity of 256 is above the 205 entries added below, so the table never resizes
        // while it is filled. If more than 256 entries are ever added, this capacity must grow
        // with them, or the table will resize partway through the build.
        var code = new Dictionary<int, iz>(256);
        // Dictionary.Add throws ArgumentException when a key is already present. Any two items
        // whose aea() values match will stop the build at the second of them, and no table is
        // returned. The order of the Add calls does not change lookups; it only decides which line
        // throws. When adding an item, make sure its code is not already used by another line.
        code.Add(from.akx.aea(), new(from.akx, byk));
        // Each line reads the same member of from twice: once to compute the key with aea(), and
        // once as the entry's item. A lookup by a code therefore gives back the member that
        // produced it. If one of these members is a property rather than a field, it is evaluated
        // on both reads, so the key and the stored item come from separate reads.
        code.Add(from.agp.aea(), new(from.agp, bri));
        // Each new(...) here is target-typed, so it builds an iz, the dictionary's value type. The
        // second argument, such as btd, must fit the matching iz constructor parameter. Changing
        // the dictionary's value type changes which constructor every one of these lines calls.
        code.Add(from.anl.aea(), new(from.anl, btd));
        code.Add(from.ahf.aea(), new(from.ahf, bwa));
        code.Add(from.amy.aea(), new(from.amy, brn));
        code.Add(from.alk.aea(), new(from.alk, bqn));
        code.Add(from.ama.aea(), new(from.ama, bzk));
        code.Add(from.aoc.aea(), new(from.aoc, bxr));
        code.Add(from.anv.aea(), new(from.anv, byz));
        code.Add(from.aic.aea(), new(from.aic, cde));
        code.Add(from.ame.aea(), new(from.ame, ccq));
        code.Add(from.ajp.aea(), new(from.ajp, bul));
        code.Add(from.alg.aea(), new(from.alg, bzh));
        code.Add(from.amw.aea(), new(from.amw, bxv));
        code.Add(from.aoe.aea(), new(from.aoe, bxb));
        code.Add(from.alh.aea(), new(from.alh, bum));
        code.Add(from.ahh.aea(), new(from.ahh, bsn));
        // Suppose agt.aea() returned 42. The table would then map 42 to the entry holding agt and
        // byh, and a caller asking for 42 gets that pair. A caller asking for a code that none of
        // these members produces finds nothing: TryGetValue returns false and the indexer throws
        // KeyNotFoundException.
        code.Add(from.agt.aea(), new(from.agt, byh));
        code.Add(from.ajv.aea(), new(from.ajv, brb));
        code.Add(from.ahd.aea(), new(from.ahd, cbt));
        code.Add(from.amk.aea(), new(from.amk, cco));
        code.Add(from.ant.aea(), new(from.ant, bwk));
        code.Add(from.ajg.aea(), new(from.ajg, bwb));
        code.Add(from.ala.aea(), new(from.ala, brw));
        code.Add(from.ali.aea(), new(from.ali, cce));
        code.Add(from.anj.aea(), new(from.anj, cbk));
        code.Add(from.aki.aea(), new(from.aki, car));
        code.Add(from.aib.aea(), new(from.aib, bwi));
        code.Add(from.anb.aea(), new(from.anb, bxs));
        code.Add(from.als.aea(), new(from.als, bzj));
        code.Add(from.aoj.aea(), new(from.aoj, bug));
        code.Add(from.alt.aea(), new(from.alt, cat));
        code.Add(from.aoa.aea(), new(from.aoa, buf));
        code.Add(from.ahu.aea(), new(from.ahu, cbo));
        code.Add(from.ajw.aea(), new(from.ajw, bzs));
        code.Add(from.aiq.aea(), new(from.aiq, bvr));
        code.Add(from.ans.aea(), new(from.ans, bqo));
        // Keys are plain int values compared with default integer equality. Zero and negative
        // codes are valid keys, as long as each differs from the code of every other line.
        code.Add(from.all.aea(), new(from.all, cec));
        code.Add(from.aks.aea(), new(from.aks, ccf));
        code.Add(from.aip.aea(), new(from.aip, cdq));
        code.Add(from.aob.aea(), new(from.aob, bvl));
        code.Add(from.amm.aea(), new(from.amm, bvm));
        code.Add(from.akm.aea(), new(from.akm, bry));
        code.Add(from.amv.aea(), new(from.amv, bvx));
        code.Add(from.anf.aea(), new(from.anf, bsr));
        code.Add(from.akz.aea(), new(from.akz, bse));
        code.Add(from.ahb.aea(), new(from.ahb, bye));
        code.Add(from.anc.aea(), new(from.anc, cag));
        code.Add(from.aor.aea(), new(from.aor, cca));
        code.Add(from.ams.aea(), new(from.ams, btn));
        // This line is keyed by akv's code and stores akv as the entry's item.
        code.Add(from.akv.aea(), new(from.akv, bua));
        // The calls run strictly from top to bottom. If an aea() call throws partway down, the
        // exception leaves the method. The partly filled dictionary is held only by the local
        // variable, so it is dropped along with it.
        code.Add(from.aju.aea(), new(from.aju, cak));
        code.Add(from.anr.aea(), new(from.anr, bwm));
        code.Add(from.air.aea(), new(from.air, cbn));
        code.Add(from.ahe.aea(), new(from.ahe, bvh));
        code.Add(from.ahn.aea(), new(from.ahn, ccp));
        code.Add(from.anh.aea(), new(from.anh, brs));
        code.Add(from.ajm.aea(), new(from.ajm, buq));
        code.Add(from.ale.aea(), new(from.ale, cbj));
        code.Add(from.agm.aea(), new(from.agm, ccr));
        code.Add(from.ajq.aea(), new(from.ajq, bty));
        code.Add(from.ang.aea(), new(from.ang, cay));
        code.Add(from.alv.aea(), new(from.alv, ceb));
        code.Add(from.alw.aea(), new(from.alw, cdl));
        code.Add(from.alm.aea(), new(from.alm, ccb));
        code.Add(from.agr.aea(), new(from.agr, byu));
        code.Add(from.ane.aea(), new(from.ane, btt));
        code.Add(from.aly.aea(), new(from.aly, bzf));
        code.Add(from.ajt.aea(), new(from.ajt, brp));
        code.Add(from.ako.aea(), new(from.ako, brx));
        code.Add(from.ajl.aea(), new(from.ajl, bzt));
        code.Add(from.akw.aea(), new(from.akw, bus));
        code.Add(from.ajn.aea(), new(from.ajn, bvb));
        code.Add(from.ahv.aea(), new(from.ahv, brc));
        code.Add(from.ahg.aea(), new(from.ahg, bvp));
        code.Add(from.ano.aea(), new(from.ano, brg));
        // Rewriting these calls as code[key] = value would change how a repeated code is handled.
        // The later line would overwrite the earlier entry with no error, and the table would end
        // up with fewer entries than there are lines.
        code.Add(from.agn.aea(), new(from.agn, buc));
        code.Add(from.amh.aea(), new(from.amh, bwo));
        code.Add(from.ahi.aea(), new(from.ahi, bzg));
        code.Add(from.alr.aea(), new(from.alr, byc));
        code.Add(from.ajo.aea(), new(from.ajo, bvt));
        code.Add(from.aie.aea(), new(from.aie, bxu));
        code.Add(from.alf.aea(), new(from.alf, ccj));
        code.Add(from.ajf.aea(), new(from.ajf, bvs));
        code.Add(from.agy.aea(), new(from.agy, bxm));
        code.Add(from.alz.aea(), new(from.alz, byx));
        code.Add(from.amg.aea(), new(from.amg, btj));
        code.Add(from.amz.aea(), new(from.amz, bqq));
        code.Add(from.ahx.aea(), new(from.ahx, btl));
        code.Add(from.alc.aea(), new(from.alc, bwg));
        // This entry is keyed by ahw's own code and holds ahw.
        code.Add(from.ahw.aea(), new(from.ahw, cdr));
        // Removing a line removes that item's code from the table, so any caller that looks the
        // code up afterwards gets no entry. Adding a line needs both a member readable on du and a
        // handler to pair with it.
        code.Add(from.anz.aea(), new(from.anz, bun));
        code.Add(from.agq.aea(), new(from.agq, bwj));
        code.Add(from.amq.aea(), new(from.amq, bsa));
        code.Add(from.ajr.aea(), new(from.ajr, bvd));
        code.Add(from.alj.aea(), new(from.alj, bto));
        code.Add(from.aof.aea(), new(from.aof, bwu));
        code.Add(from.aln.aea(), new(from.aln, bqw));
        code.Add(from.aji.aea(), new(from.aji, bvk));
        code.Add(from.agu.aea(), new(from.agu, cas));
        code.Add(from.amd.aea(), new(from.amd, cbd));
        code.Add(from.ain.aea(), new(from.ain, bxp));
        code.Add(from.akn.aea(), new(from.akn, bzn));
        code.Add(from.akk.aea(), new(from.akk, cee));
        code.Add(from.akf.aea(), new(from.akf, bzr));
        code.Add(from.aoi.aea(), new(from.aoi, bsg));
        code.Add(from.alq.aea(), new(from.alq, cdu));
        code.Add(from.alu.aea(), new(from.alu, bqt));
        code.Add(from.ahp.aea(), new(from.ahp, ccd));
        code.Add(from.amc.aea(), new(from.amc, cct));
        code.Add(from.amx.aea(), new(from.amx, cdf));
        code.Add(from.ajb.aea(), new(from.ajb, bxw));
        code.Add(from.ake.aea(), new(from.ake, cbl));
        code.Add(from.ahy.aea(), new(from.ahy, bvq));
        code.Add(from.aio.aea(), new(from.aio, btf));
        code.Add(from.aol.aea(), new(from.aol, bxg));
        code.Add(from.agv.aea(), new(from.agv, ccn));
        code.Add(from.aom.aea(), new(from.aom, cef));
        code.Add(from.amr.aea(), new(from.amr, ccz));
        code.Add(from.alb.aea(), new(from.alb, brd));
        code.Add(from.aop.aea(), new(from.aop, cbf));
        code.Add(from.aiv.aea(), new(from.aiv, bxk));
        code.Add(from.ami.aea(), new(from.ami, ced));
        code.Add(from.akt.aea(), new(from.akt, byt));
        code.Add(from.aml.aea(), new(from.aml, bxi));
        // The handler in each line is fixed in the source, while the du argument only supplies the
        // items and their codes. Two du values whose members return different codes therefore give
        // tables with the same handlers under different keys.
        code.Add(from.agw.aea(), new(from.agw, cdc));
        code.Add(from.agz.aea(), new(from.agz, bsj));
        code.Add(from.anu.aea(), new(from.anu, bsm));
        code.Add(from.akg.aea(), new(from.akg, ccy));
        code.Add(from.aos.aea(), new(from.aos, buk));
        code.Add(from.aka.aea(), new(from.aka, bux));
        code.Add(from.aii.aea(), new(from.aii, bww));
        code.Add(from.aih.aea(), new(from.aih, byw));
        code.Add(from.aod.aea(), new(from.aod, bvu));
        code.Add(from.anp.aea(), new(from.anp, cby));
        code.Add(from.ajz.aea(), new(from.ajz, cdk));
        code.Add(from.aiu.aea(), new(from.aiu, bzd));
        code.Add(from.ajy.aea(), new(from.ajy, bxh));
        code.Add(from.ajc.aea(), new(from.ajc, bsh));
        code.Add(from.ank.aea(), new(from.ank, bvy));
        code.Add(from.alo.aea(), new(from.alo, bxe));
        code.Add(from.akh.aea(), new(from.akh, bvi));
        code.Add(from.akb.aea(), new(from.akb, bub));
        code.Add(from.akl.aea(), new(from.akl, byo));
        code.Add(from.aoo.aea(), new(from.aoo, ceh));
        code.Add(from.ahl.aea(), new(from.ahl, bqu));
        code.Add(from.aix.aea(), new(from.aix, cdh));
        code.Add(from.amf.aea(), new(from.amf, buv));
        code.Add(from.agx.aea(), new(from.agx, btu));
        code.Add(from.amb.aea(), new(from.amb, cdp));
        code.Add(from.amp.aea(), new(from.amp, bvz));
        code.Add(from.aku.aea(), new(from.aku, bxo));
        code.Add(from.anq.aea(), new(from.anq, caa));
        code.Add(from.aia.aea(), new(from.aia, bzz));
        code.Add(from.ahm.aea(), new(from.ahm, bsb));
        code.Add(from.amj.aea(), new(from.amj, cdi));
        code.Add(from.anx.aea(), new(from.anx, bwn));
        code.Add(from.ann.aea(), new(from.ann, bxc));
        code.Add(from.aho.aea(), new(from.aho, btb));
        code.Add(from.alp.aea(), new(from.alp, cbp));
        code.Add(from.amn.aea(), new(from.amn, bvj));
        code.Add(from.any.aea(), new(from.any, bvv));
        code.Add(from.aiw.aea(), new(from.aiw, ccu));
        code.Add(from.akr.aea(), new(from.akr, ccl));
        code.Add(from.aig.aea(), new(from.aig, byn));
        // The only thing that ties akd to bwe is this call, and the same holds for every other
        // item and handler pair. Swapping the second arguments of two lines swaps which handler
        // each of those codes reaches, and no exception or check will point it out.
        code.Add(from.akd.aea(), new(from.akd, bwe));
        code.Add(from.aik.aea(), new(from.aik, ceg));
        code.Add(from.aim.aea(), new(from.aim, bth));
        code.Add(from.ani.aea(), new(from.ani, bxl));
        code.Add(from.ajx.aea(), new(from.ajx, cdj));
        code.Add(from.aog.aea(), new(from.aog, bwl));
        code.Add(from.ald.aea(), new(from.ald, bur));
        code.Add(from.amt.aea(), new(from.amt, bzi));
        code.Add(from.agk.aea(), new(from.agk, cdv));
        code.Add(from.ajs.aea(), new(from.ajs, bss));
        code.Add(from.akj.aea(), new(from.akj, bzw));
        code.Add(from.aif.aea(), new(from.aif, brf));
        code.Add(from.ags.aea(), new(from.ags, bys));
        code.Add(from.ajd.aea(), new(from.ajd, cbr));
        code.Add(from.aon.aea(), new(from.aon, bsi));
        code.Add(from.amu.aea(), new(from.amu, btc));
        code.Add(from.akq.aea(), new(from.akq, cdo));
        code.Add(from.aij.aea(), new(from.aij, byd));
        code.Add(from.ahr.aea(), new(from.ahr, btw));
        code.Add(from.aiy.aea(), new(from.aiy, bva));
        code.Add(from.ahk.aea(), new(from.ahk, btv));
        code.Add(from.aht.aea(), new(from.aht, bsy));
        code.Add(from.ahj.aea(), new(from.ahj, cdy));
        code.Add(from.ahc.aea(), new(from.ahc, bsz));
        code.Add(from.aje.aea(), new(from.aje, bzb));
        code.Add(from.ahs.aea(), new(from.ahs, bzp));
        code.Add(from.akp.aea(), new(from.akp, cbg));
        code.Add(from.aok.aea(), new(from.aok, cbs));
        code.Add(from.ahz.aea(), new(from.ahz, but));
        code.Add(from.aha.aea(), new(from.aha, cbq));
        code.Add(from.ajk.aea(), new(from.ajk, btg));
        code.Add(from.ait.aea(), new(from.ait, bzo));
        code.Add(from.ahq.aea(), new(from.ahq, bym));
        code.Add(from.aid.aea(), new(from.aid, byi));
        code.Add(from.aky.aea(), new(from.aky, bxq));
        code.Add(from.ais.aea(), new(from.ais, bxy));
        code.Add(from.aoh.aea(), new(from.aoh, cah));
        code.Add(from.ajh.aea(), new(from.ajh, bti));
        code.Add(from.akc.aea(), new(from.akc, bro));
        // This is the last entry. Once it is added without an exception, each listed code is
        // present exactly once, so a caller can treat a missing key as a code outside this set.
        code.Add(from.ail.aea(), new(from.ail, bzx));
    
        // The caller owns the returned dictionary. Nothing here keeps a reference to it, so later
        // changes by the caller do not affect any other call.
        return code;
    }
}
