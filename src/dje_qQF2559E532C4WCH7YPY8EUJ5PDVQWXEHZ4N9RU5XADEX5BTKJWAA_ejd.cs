/*
 * Builds a lookup table from integer keys to hw records, one for each of 205 members read from an
 * m instance. Each record pairs that member with an ib delegate bound to its own handler method.
 * The single static method brd reads the members in a fixed sequence and gets each key by calling
 * arf() on the member. It inserts each pair into a new dictionary and returns that dictionary to
 * the caller. A caller can then dispatch by integer: look up a key, get the hw, and reach both the
 * member and its handler through it. Nothing is cached here, so every call builds and fills a
 * fresh table.
 */
using System.Collections.Generic;

internal sealed partial class dje_qQF2559E532C4WCH7YPY8EUJ5PDVQWXEHZ4N9RU5XADEX5BTKJWAA_ejd
{
    /// <summary>
    /// The m argument is only read and never stored. The key set is exactly what arf() reports for
    /// the 205 members listed below. A lookup with any other key finds nothing: TryGetValue returns
    /// false, and the indexer throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<int, hw> brd(m entries)
    {
        // A capacity of 256 is above the 205 insertions that follow, so the table is sized once
        // and never grows while it is filled. Adding more than 51 further lines would still work,
        // but the dictionary would then resize partway through the build.
        Dictionary<int, hw> table = new(256);
        // The first 30 insertions use this local only as the receiver for arf(). Each hw is built
        // from a second read of the same member of entries, not from the local.
        ew entry = entries.qq;
        // Dictionary.Add throws ArgumentException when the key is already present, so every arf()
        // value across all 205 members must be distinct. For example, if entries.qq and a later
        // member both reported 12, the later Add would throw and brd would return no table at all.
        table.Add(entry.arf(), new hw(entries.qq, new ib(bhi)));
        // Reassigning the local and then calling arf() on it gives the same key as the inline form
        // used from entries.ow onward. Converting a line between the two styles does not change
        // the result.
        entry = entries.rg;
        table.Add(entry.arf(), new hw(entries.rg, new ib(bsb)));
        entry = entries.pr;
        table.Add(entry.arf(), new hw(entries.pr, new ib(bmv)));
        entry = entries.qz;
        table.Add(entry.arf(), new hw(entries.qz, new ib(bki)));
        entry = entries.ob;
        table.Add(entry.arf(), new hw(entries.ob, new ib(bsn)));
        entry = entries.mf;
        table.Add(entry.arf(), new hw(entries.mf, new ib(bod)));
        entry = entries.ov;
        table.Add(entry.arf(), new hw(entries.ov, new ib(bpz)));
        entry = entries.jq;
        table.Add(entry.arf(), new hw(entries.jq, new ib(bqx)));
        entry = entries.mu;
        table.Add(entry.arf(), new hw(entries.mu, new ib(bpv)));
        entry = entries.ox;
        table.Add(entry.arf(), new hw(entries.ox, new ib(bsz)));
        entry = entries.mv;
        table.Add(entry.arf(), new hw(entries.mv, new ib(bpr)));
        entry = entries.qr;
        table.Add(entry.arf(), new hw(entries.qr, new ib(bgb)));
        entry = entries.nx;
        table.Add(entry.arf(), new hw(entries.nx, new ib(bgu)));
        entry = entries.lp;
        table.Add(entry.arf(), new hw(entries.lp, new ib(bmz)));
        entry = entries.qm;
        table.Add(entry.arf(), new hw(entries.qm, new ib(bhy)));
        // Insertion order has no effect on lookups. It matters only when two keys collide: the
        // first Add of a key succeeds, and the second one throws.
        entry = entries.kj;
        table.Add(entry.arf(), new hw(entries.kj, new ib(bnq)));
        entry = entries.jn;
        table.Add(entry.arf(), new hw(entries.jn, new ib(brn)));
        entry = entries.rc;
        table.Add(entry.arf(), new hw(entries.rc, new ib(blb)));
        entry = entries.po;
        table.Add(entry.arf(), new hw(entries.po, new ib(btm)));
        entry = entries.rm;
        table.Add(entry.arf(), new hw(entries.rm, new ib(bqu)));
        entry = entries.lu;
        table.Add(entry.arf(), new hw(entries.lu, new ib(big)));
        entry = entries.ni;
        table.Add(entry.arf(), new hw(entries.ni, new ib(bkc)));
        entry = entries.ji;
        table.Add(entry.arf(), new hw(entries.ji, new ib(bli)));
        entry = entries.lz;
        table.Add(entry.arf(), new hw(entries.lz, new ib(boq)));
        entry = entries.mx;
        table.Add(entry.arf(), new hw(entries.mx, new ib(bjn)));
        entry = entries.mh;
        table.Add(entry.arf(), new hw(entries.mh, new ib(bmk)));
        entry = entries.ln;
        table.Add(entry.arf(), new hw(entries.ln, new ib(bqy)));
        entry = entries.nh;
        table.Add(entry.arf(), new hw(entries.nh, new ib(bob)));
        entry = entries.pl;
        table.Add(entry.arf(), new hw(entries.pl, new ib(bol)));
        entry = entries.kl;
        table.Add(entry.arf(), new hw(entries.kl, new ib(blw)));
        // From here on, each insertion calls arf() on the member directly instead of going through
        // the local. The local keeps the value entries.kl gave it above and is not read again.
        table.Add(entries.ow.arf(), new hw(entries.ow, new ib(bsu)));
        table.Add(entries.ps.arf(), new hw(entries.ps, new ib(bti)));
        table.Add(entries.li.arf(), new hw(entries.li, new ib(bjq)));
        table.Add(entries.kw.arf(), new hw(entries.kw, new ib(bfy)));
        table.Add(entries.jj.arf(), new hw(entries.jj, new ib(bsk)));
        table.Add(entries.jy.arf(), new hw(entries.jy, new ib(bsg)));
        table.Add(entries.jk.arf(), new hw(entries.jk, new ib(bmg)));
        table.Add(entries.rh.arf(), new hw(entries.rh, new ib(bgz)));
        table.Add(entries.nj.arf(), new hw(entries.nj, new ib(bgc)));
        table.Add(entries.qg.arf(), new hw(entries.qg, new ib(bhv)));
        table.Add(entries.no.arf(), new hw(entries.no, new ib(bng)));
        table.Add(entries.ku.arf(), new hw(entries.ku, new ib(bgq)));
        table.Add(entries.pu.arf(), new hw(entries.pu, new ib(bmx)));
        table.Add(entries.me.arf(), new hw(entries.me, new ib(brj)));
        table.Add(entries.oo.arf(), new hw(entries.oo, new ib(bsx)));
        table.Add(entries.qf.arf(), new hw(entries.qf, new ib(bgs)));
        table.Add(entries.ng.arf(), new hw(entries.ng, new ib(bpb)));
        table.Add(entries.qd.arf(), new hw(entries.qd, new ib(bhq)));
        table.Add(entries.mo.arf(), new hw(entries.mo, new ib(bif)));
        table.Add(entries.np.arf(), new hw(entries.np, new ib(bmd)));
        table.Add(entries.rd.arf(), new hw(entries.rd, new ib(bth)));
        table.Add(entries.ka.arf(), new hw(entries.ka, new ib(bgh)));
        table.Add(entries.pt.arf(), new hw(entries.pt, new ib(bmf)));
        table.Add(entries.ms.arf(), new hw(entries.ms, new ib(bnv)));
        table.Add(entries.ml.arf(), new hw(entries.ml, new ib(bhj)));
        table.Add(entries.jl.arf(), new hw(entries.jl, new ib(btn)));
        table.Add(entries.qk.arf(), new hw(entries.qk, new ib(bji)));
        table.Add(entries.lo.arf(), new hw(entries.lo, new ib(bju)));
        table.Add(entries.kz.arf(), new hw(entries.kz, new ib(bmj)));
        table.Add(entries.op.arf(), new hw(entries.op, new ib(bka)));
        table.Add(entries.lv.arf(), new hw(entries.lv, new ib(boc)));
        // Each line creates a new ib delegate from a method group and a new hw. Every call to brd
        // therefore allocates 205 delegates and 205 records, and code that rebuilds the table
        // repeatedly pays that cost each time.
        table.Add(entries.jf.arf(), new hw(entries.jf, new ib(bqw)));
        table.Add(entries.kk.arf(), new hw(entries.kk, new ib(bhd)));
        table.Add(entries.nq.arf(), new hw(entries.nq, new ib(bno)));
        table.Add(entries.qv.arf(), new hw(entries.qv, new ib(bta)));
        table.Add(entries.ph.arf(), new hw(entries.ph, new ib(bgo)));
        table.Add(entries.ny.arf(), new hw(entries.ny, new ib(bij)));
        table.Add(entries.ky.arf(), new hw(entries.ky, new ib(bqp)));
        table.Add(entries.pn.arf(), new hw(entries.pn, new ib(bms)));
        table.Add(entries.qt.arf(), new hw(entries.qt, new ib(bpu)));
        table.Add(entries.qn.arf(), new hw(entries.qn, new ib(bor)));
        table.Add(entries.mn.arf(), new hw(entries.mn, new ib(bma)));
        table.Add(entries.mj.arf(), new hw(entries.mj, new ib(bpn)));
        table.Add(entries.qb.arf(), new hw(entries.qb, new ib(bra)));
        table.Add(entries.pb.arf(), new hw(entries.pb, new ib(bqg)));
        table.Add(entries.kp.arf(), new hw(entries.kp, new ib(blf)));
        table.Add(entries.nn.arf(), new hw(entries.nn, new ib(bpd)));
        table.Add(entries.rl.arf(), new hw(entries.rl, new ib(bln)));
        table.Add(entries.re.arf(), new hw(entries.re, new ib(bhn)));
        table.Add(entries.nl.arf(), new hw(entries.nl, new ib(bkh)));
        table.Add(entries.qe.arf(), new hw(entries.qe, new ib(bge)));
        table.Add(entries.py.arf(), new hw(entries.py, new ib(bjy)));
        table.Add(entries.mg.arf(), new hw(entries.mg, new ib(bhm)));
        table.Add(entries.ma.arf(), new hw(entries.ma, new ib(bpg)));
        table.Add(entries.lf.arf(), new hw(entries.lf, new ib(bim)));
        table.Add(entries.pw.arf(), new hw(entries.pw, new ib(boo)));
        table.Add(entries.mb.arf(), new hw(entries.mb, new ib(bll)));
        table.Add(entries.kh.arf(), new hw(entries.kh, new ib(bip)));
        table.Add(entries.qs.arf(), new hw(entries.qs, new ib(btk)));
        table.Add(entries.qc.arf(), new hw(entries.qc, new ib(bgm)));
        table.Add(entries.mk.arf(), new hw(entries.mk, new ib(bps)));
        table.Add(entries.oy.arf(), new hw(entries.oy, new ib(bkv)));
        table.Add(entries.qu.arf(), new hw(entries.qu, new ib(brz)));
        table.Add(entries.ke.arf(), new hw(entries.ke, new ib(bpo)));
        table.Add(entries.lj.arf(), new hw(entries.lj, new ib(ble)));
        table.Add(entries.pj.arf(), new hw(entries.pj, new ib(bla)));
        table.Add(entries.kc.arf(), new hw(entries.kc, new ib(btj)));
        table.Add(entries.nc.arf(), new hw(entries.nc, new ib(bsf)));
        table.Add(entries.ju.arf(), new hw(entries.ju, new ib(bhs)));
        table.Add(entries.pc.arf(), new hw(entries.pc, new ib(bik)));
        table.Add(entries.mp.arf(), new hw(entries.mp, new ib(bot)));
        table.Add(entries.oh.arf(), new hw(entries.oh, new ib(bkx)));
        table.Add(entries.lw.arf(), new hw(entries.lw, new ib(bpx)));
        table.Add(entries.ks.arf(), new hw(entries.ks, new ib(bpp)));
        table.Add(entries.mt.arf(), new hw(entries.mt, new ib(bnj)));
        table.Add(entries.my.arf(), new hw(entries.my, new ib(bgg)));
        table.Add(entries.ns.arf(), new hw(entries.ns, new ib(bsc)));
        table.Add(entries.qa.arf(), new hw(entries.qa, new ib(blg)));
        table.Add(entries.jz.arf(), new hw(entries.jz, new ib(bqk)));
        table.Add(entries.jo.arf(), new hw(entries.jo, new ib(bnw)));
        table.Add(entries.jw.arf(), new hw(entries.jw, new ib(bjh)));
        // To add a handler, insert one more line in this pattern, using a member whose arf() value
        // is not already in the table. Nothing in this method checks that a member is paired with
        // a particular method. Swapping two method names here silently changes which handler runs
        // for each of those keys.
        table.Add(entries.nz.arf(), new hw(entries.nz, new ib(bgy)));
        table.Add(entries.om.arf(), new hw(entries.om, new ib(bky)));
        table.Add(entries.ki.arf(), new hw(entries.ki, new ib(bry)));
        table.Add(entries.ne.arf(), new hw(entries.ne, new ib(brb)));
        table.Add(entries.nu.arf(), new hw(entries.nu, new ib(bru)));
        table.Add(entries.kf.arf(), new hw(entries.kf, new ib(brh)));
        table.Add(entries.oq.arf(), new hw(entries.oq, new ib(bsr)));
        table.Add(entries.kq.arf(), new hw(entries.kq, new ib(brm)));
        table.Add(entries.qw.arf(), new hw(entries.qw, new ib(bqv)));
        table.Add(entries.rf.arf(), new hw(entries.rf, new ib(bow)));
        table.Add(entries.mm.arf(), new hw(entries.mm, new ib(bmn)));
        table.Add(entries.kn.arf(), new hw(entries.kn, new ib(bnx)));
        table.Add(entries.pa.arf(), new hw(entries.pa, new ib(biy)));
        table.Add(entries.nm.arf(), new hw(entries.nm, new ib(brt)));
        table.Add(entries.md.arf(), new hw(entries.md, new ib(biu)));
        table.Add(entries.os.arf(), new hw(entries.os, new ib(bnk)));
        table.Add(entries.nf.arf(), new hw(entries.nf, new ib(bqo)));
        table.Add(entries.nt.arf(), new hw(entries.nt, new ib(bsi)));
        table.Add(entries.ol.arf(), new hw(entries.ol, new ib(bld)));
        table.Add(entries.jh.arf(), new hw(entries.jh, new ib(bmo)));
        table.Add(entries.pz.arf(), new hw(entries.pz, new ib(bpj)));
        table.Add(entries.oz.arf(), new hw(entries.oz, new ib(bkm)));
        table.Add(entries.js.arf(), new hw(entries.js, new ib(bkf)));
        table.Add(entries.qh.arf(), new hw(entries.qh, new ib(bmu)));
        table.Add(entries.mr.arf(), new hw(entries.mr, new ib(bia)));
        table.Add(entries.kv.arf(), new hw(entries.kv, new ib(bks)));
        table.Add(entries.oe.arf(), new hw(entries.oe, new ib(bib)));
        table.Add(entries.lh.arf(), new hw(entries.lh, new ib(boz)));
        table.Add(entries.oj.arf(), new hw(entries.oj, new ib(bpw)));
        table.Add(entries.jv.arf(), new hw(entries.jv, new ib(boe)));
        table.Add(entries.lm.arf(), new hw(entries.lm, new ib(blx)));
        table.Add(entries.lr.arf(), new hw(entries.lr, new ib(bjz)));
        table.Add(entries.ok.arf(), new hw(entries.ok, new ib(bko)));
        table.Add(entries.kt.arf(), new hw(entries.kt, new ib(bgn)));
        table.Add(entries.rn.arf(), new hw(entries.rn, new ib(bqt)));
        table.Add(entries.nw.arf(), new hw(entries.nw, new ib(blh)));
        table.Add(entries.lt.arf(), new hw(entries.lt, new ib(bnf)));
        table.Add(entries.od.arf(), new hw(entries.od, new ib(bir)));
        table.Add(entries.pk.arf(), new hw(entries.pk, new ib(bgk)));
        table.Add(entries.pf.arf(), new hw(entries.pf, new ib(bnm)));
        table.Add(entries.qx.arf(), new hw(entries.qx, new ib(biq)));
        table.Add(entries.qy.arf(), new hw(entries.qy, new ib(bpi)));
        table.Add(entries.km.arf(), new hw(entries.km, new ib(bpl)));
        table.Add(entries.qi.arf(), new hw(entries.qi, new ib(bmh)));
        table.Add(entries.og.arf(), new hw(entries.og, new ib(bku)));
        table.Add(entries.ly.arf(), new hw(entries.ly, new ib(bgw)));
        table.Add(entries.ra.arf(), new hw(entries.ra, new ib(bke)));
        table.Add(entries.lq.arf(), new hw(entries.lq, new ib(bpk)));
        table.Add(entries.nv.arf(), new hw(entries.nv, new ib(bgi)));
        table.Add(entries.mq.arf(), new hw(entries.mq, new ib(bht)));
        // An exception from any arf() call or Add propagates out of brd. The partly filled table
        // is then unreachable, because it is only handed out by the return at the end.
        table.Add(entries.lx.arf(), new hw(entries.lx, new ib(bho)));
        table.Add(entries.pg.arf(), new hw(entries.pg, new ib(boh)));
        table.Add(entries.oi.arf(), new hw(entries.oi, new ib(bhx)));
        table.Add(entries.jg.arf(), new hw(entries.jg, new ib(bhe)));
        table.Add(entries.jr.arf(), new hw(entries.jr, new ib(bix)));
        table.Add(entries.pv.arf(), new hw(entries.pv, new ib(bna)));
        table.Add(entries.ri.arf(), new hw(entries.ri, new ib(bnb)));
        table.Add(entries.ql.arf(), new hw(entries.ql, new ib(brx)));
        table.Add(entries.na.arf(), new hw(entries.na, new ib(bkn)));
        table.Add(entries.qj.arf(), new hw(entries.qj, new ib(bgf)));
        table.Add(entries.ou.arf(), new hw(entries.ou, new ib(brp)));
        table.Add(entries.mz.arf(), new hw(entries.mz, new ib(bqj)));
        table.Add(entries.nr.arf(), new hw(entries.nr, new ib(bkt)));
        table.Add(entries.kb.arf(), new hw(entries.kb, new ib(bpq)));
        table.Add(entries.jp.arf(), new hw(entries.jp, new ib(bkj)));
        table.Add(entries.pp.arf(), new hw(entries.pp, new ib(bou)));
        table.Add(entries.jt.arf(), new hw(entries.jt, new ib(bpm)));
        table.Add(entries.oa.arf(), new hw(entries.oa, new ib(bne)));
        table.Add(entries.pd.arf(), new hw(entries.pd, new ib(bsj)));
        table.Add(entries.rk.arf(), new hw(entries.rk, new ib(boj)));
        table.Add(entries.lb.arf(), new hw(entries.lb, new ib(bhb)));
        table.Add(entries.kg.arf(), new hw(entries.kg, new ib(bit)));
        table.Add(entries.px.arf(), new hw(entries.px, new ib(bhh)));
        table.Add(entries.lg.arf(), new hw(entries.lg, new ib(bnu)));
        table.Add(entries.of.arf(), new hw(entries.of, new ib(bmp)));
        table.Add(entries.ll.arf(), new hw(entries.ll, new ib(bjt)));
        table.Add(entries.le.arf(), new hw(entries.le, new ib(bja)));
        table.Add(entries.pq.arf(), new hw(entries.pq, new ib(brr)));
        table.Add(entries.nk.arf(), new hw(entries.nk, new ib(bro)));
        table.Add(entries.kd.arf(), new hw(entries.kd, new ib(brc)));
        table.Add(entries.ro.arf(), new hw(entries.ro, new ib(bjb)));
        table.Add(entries.qo.arf(), new hw(entries.qo, new ib(bny)));
        table.Add(entries.lk.arf(), new hw(entries.lk, new ib(bmw)));
        table.Add(entries.kx.arf(), new hw(entries.kx, new ib(bpe)));
        table.Add(entries.ko.arf(), new hw(entries.ko, new ib(btb)));
        table.Add(entries.je.arf(), new hw(entries.je, new ib(bjd)));
        table.Add(entries.rb.arf(), new hw(entries.rb, new ib(bid)));
        table.Add(entries.la.arf(), new hw(entries.la, new ib(bhu)));
        table.Add(entries.oc.arf(), new hw(entries.oc, new ib(bjs)));
        table.Add(entries.ot.arf(), new hw(entries.ot, new ib(bmy)));
        table.Add(entries.mc.arf(), new hw(entries.mc, new ib(bsl)));
        table.Add(entries.jm.arf(), new hw(entries.jm, new ib(bph)));
        table.Add(entries.pm.arf(), new hw(entries.pm, new ib(bmm)));
        // This is the last of the 205 insertions. Any failed Add leaves brd through an exception,
        // so a table that brd does return always holds exactly 205 entries.
        table.Add(entries.pe.arf(), new hw(entries.pe, new ib(boa)));
        // The caller receives the only reference to this dictionary, and the dictionary is
        // mutable. If the caller shares it and later adds or removes keys, dispatch changes for
        // every holder of that reference.
        return table;
    }
}
