/*
 * Builds a lookup table that maps an integer key, taken from aun() on each descriptor held by
 * MessageSchema, to a FieldEntry pairing that descriptor with a ValueCodec built from one of this
 * class's methods. The single method reads the schema's descriptor fields in a fixed sequence and
 * inserts one entry per field, 205 in all, then hands the filled dictionary back. No state is kept
 * between calls: every call allocates a fresh table, so a caller that wants to reuse it must hold
 * on to the result. If any two descriptors yield the same key, the build throws before anything is
 * returned.
 */
using System.Collections.Generic;

internal sealed partial class FieldTableFactory {
    /// <summary>
    /// Takes the schema whose descriptor fields supply both the keys and the stored entries. The
    /// result holds exactly one entry per Add below and belongs to the caller, since nothing here
    /// keeps a reference to it. A descriptor that is not listed is simply absent from the table, so
    /// looking it up later misses rather than failing at build time.
    /// </summary>
    private static Dictionary<int, FieldEntry> bnp(MessageSchema schema)
    {
        // The initial capacity of 256 exceeds the 205 entries added below (30 in the first block,
        // 175 in the second), so the table is sized once and does not grow during the build. Up to
        // 51 further fields could be added before the dictionary would have to reallocate.
        Dictionary<int, FieldEntry> a = new Dictionary<int, FieldEntry>(256);
        // Reading a field of schema dereferences it, so a null schema throws
        // NullReferenceException here, before the dictionary holds any entry.
        FieldDescriptor descriptor = schema.aga;
        // The key is computed from the local descriptor while the stored entry reads schema.aga
        // again. Dictionary.Add throws ArgumentException when the key is already present, which
        // ends the build and discards the partly filled table.
        a.Add(descriptor.aun(), new FieldEntry(schema.aga, new ValueCodec(bhe)));
        // The local is reassigned before each insertion in this block and serves only to compute
        // the key. If a new pair of lines were copied without updating this assignment, the key
        // would come from the previous field rather than the new one, while the entry would hold
        // the new field.
        descriptor = schema.aix;
        a.Add(descriptor.aun(), new FieldEntry(schema.aix, new ValueCodec(bnx)));
        descriptor = schema.afj;
        a.Add(descriptor.aun(), new FieldEntry(schema.afj, new ValueCodec(bnc)));
        descriptor = schema.agj;
        a.Add(descriptor.aun(), new FieldEntry(schema.agj, new ValueCodec(bqf)));
        descriptor = schema.aff;
        a.Add(descriptor.aun(), new FieldEntry(schema.aff, new ValueCodec(bhh)));
        descriptor = schema.amx;
        a.Add(descriptor.aun(), new FieldEntry(schema.amx, new ValueCodec(bqy)));
        descriptor = schema.aid;
        a.Add(descriptor.aun(), new FieldEntry(schema.aid, new ValueCodec(bnt)));
        descriptor = schema.ait;
        a.Add(descriptor.aun(), new FieldEntry(schema.ait, new ValueCodec(bgn)));
        descriptor = schema.afo;
        a.Add(descriptor.aun(), new FieldEntry(schema.afo, new ValueCodec(bgc)));
        descriptor = schema.amu;
        a.Add(descriptor.aun(), new FieldEntry(schema.amu, new ValueCodec(bnz)));
        descriptor = schema.agp;
        a.Add(descriptor.aun(), new FieldEntry(schema.agp, new ValueCodec(bhv)));
        // A key depends only on what aun() returns for the descriptor read here, so the dictionary
        // key and the descriptor stored in the entry must come from the same schema member for
        // lookups to return the matching codec.
        descriptor = schema.aho;
        a.Add(descriptor.aun(), new FieldEntry(schema.aho, new ValueCodec(brf)));
        descriptor = schema.ajh;
        a.Add(descriptor.aun(), new FieldEntry(schema.ajh, new ValueCodec(brb)));
        descriptor = schema.agz;
        a.Add(descriptor.aun(), new FieldEntry(schema.agz, new ValueCodec(bkr)));
        descriptor = schema.aio;
        a.Add(descriptor.aun(), new FieldEntry(schema.aio, new ValueCodec(bho)));
        descriptor = schema.amj;
        a.Add(descriptor.aun(), new FieldEntry(schema.amj, new ValueCodec(bnj)));
        descriptor = schema.ahw;
        a.Add(descriptor.aun(), new FieldEntry(schema.ahw, new ValueCodec(bqd)));
        descriptor = schema.amq;
        a.Add(descriptor.aun(), new FieldEntry(schema.amq, new ValueCodec(bmu)));
        descriptor = schema.akq;
        a.Add(descriptor.aun(), new FieldEntry(schema.akq, new ValueCodec(bsb)));
        descriptor = schema.akv;
        a.Add(descriptor.aun(), new FieldEntry(schema.akv, new ValueCodec(bsx)));
        descriptor = schema.afq;
        a.Add(descriptor.aun(), new FieldEntry(schema.afq, new ValueCodec(bsv)));
        descriptor = schema.aha;
        a.Add(descriptor.aun(), new FieldEntry(schema.aha, new ValueCodec(blz)));
        descriptor = schema.akl;
        a.Add(descriptor.aun(), new FieldEntry(schema.akl, new ValueCodec(bgk)));
        descriptor = schema.aiq;
        a.Add(descriptor.aun(), new FieldEntry(schema.aiq, new ValueCodec(bri)));
        descriptor = schema.ajb;
        a.Add(descriptor.aun(), new FieldEntry(schema.ajb, new ValueCodec(bof)));
        descriptor = schema.aik;
        a.Add(descriptor.aun(), new FieldEntry(schema.aik, new ValueCodec(boq)));
        descriptor = schema.agv;
        a.Add(descriptor.aun(), new FieldEntry(schema.agv, new ValueCodec(bfx)));
        descriptor = schema.ami;
        a.Add(descriptor.aun(), new FieldEntry(schema.ami, new ValueCodec(bmx)));
        descriptor = schema.akt;
        a.Add(descriptor.aun(), new FieldEntry(schema.akt, new ValueCodec(bow)));
        descriptor = schema.alc;
        a.Add(descriptor.aun(), new FieldEntry(schema.alc, new ValueCodec(bry)));
        // From here the key is computed directly on the schema field instead of through the local,
        // which has the same effect: one entry per line, keyed by that field's aun() result and
        // holding that field and its codec.
        a.Add(schema.afn.aun(), new FieldEntry(schema.afn, new ValueCodec(bmn)));
        a.Add(schema.aez.aun(), new FieldEntry(schema.aez, new ValueCodec(bjb)));
        a.Add(schema.alg.aun(), new FieldEntry(schema.alg, new ValueCodec(bmh)));
        a.Add(schema.ahd.aun(), new FieldEntry(schema.ahd, new ValueCodec(bla)));
        a.Add(schema.ajq.aun(), new FieldEntry(schema.ajq, new ValueCodec(btd)));
        a.Add(schema.ajc.aun(), new FieldEntry(schema.ajc, new ValueCodec(biy)));
        a.Add(schema.aim.aun(), new FieldEntry(schema.aim, new ValueCodec(brz)));
        a.Add(schema.agf.aun(), new FieldEntry(schema.agf, new ValueCodec(bqe)));
        a.Add(schema.agr.aun(), new FieldEntry(schema.agr, new ValueCodec(blq)));
        a.Add(schema.ahe.aun(), new FieldEntry(schema.ahe, new ValueCodec(bgz)));
        a.Add(schema.alv.aun(), new FieldEntry(schema.alv, new ValueCodec(bqi)));
        a.Add(schema.aki.aun(), new FieldEntry(schema.aki, new ValueCodec(bgt)));
        // Insertion order does not affect lookups by key, so lines can be reordered freely. Order
        // only decides which line throws first when two descriptors share a key. Enumeration order
        // of a Dictionary is not specified, so nothing should depend on iterating the result in
        // this sequence.
        a.Add(schema.ail.aun(), new FieldEntry(schema.ail, new ValueCodec(btj)));
        a.Add(schema.amr.aun(), new FieldEntry(schema.amr, new ValueCodec(bti)));
        a.Add(schema.amb.aun(), new FieldEntry(schema.amb, new ValueCodec(bkg)));
        a.Add(schema.ajw.aun(), new FieldEntry(schema.ajw, new ValueCodec(bgw)));
        a.Add(schema.agy.aun(), new FieldEntry(schema.agy, new ValueCodec(bsc)));
        a.Add(schema.ajx.aun(), new FieldEntry(schema.ajx, new ValueCodec(bjt)));
        a.Add(schema.agn.aun(), new FieldEntry(schema.agn, new ValueCodec(brl)));
        a.Add(schema.ali.aun(), new FieldEntry(schema.ali, new ValueCodec(bhp)));
        a.Add(schema.afx.aun(), new FieldEntry(schema.afx, new ValueCodec(bqj)));
        a.Add(schema.agc.aun(), new FieldEntry(schema.agc, new ValueCodec(boe)));
        a.Add(schema.ahk.aun(), new FieldEntry(schema.ahk, new ValueCodec(bod)));
        a.Add(schema.akg.aun(), new FieldEntry(schema.akg, new ValueCodec(bks)));
        a.Add(schema.ams.aun(), new FieldEntry(schema.ams, new ValueCodec(bql)));
        a.Add(schema.ame.aun(), new FieldEntry(schema.ame, new ValueCodec(bpg)));
        a.Add(schema.akw.aun(), new FieldEntry(schema.akw, new ValueCodec(bnf)));
        a.Add(schema.ajl.aun(), new FieldEntry(schema.ajl, new ValueCodec(bma)));
        a.Add(schema.aii.aun(), new FieldEntry(schema.aii, new ValueCodec(blo)));
        a.Add(schema.afs.aun(), new FieldEntry(schema.afs, new ValueCodec(blb)));
        a.Add(schema.ana.aun(), new FieldEntry(schema.ana, new ValueCodec(bpk)));
        a.Add(schema.age.aun(), new FieldEntry(schema.age, new ValueCodec(bld)));
        a.Add(schema.aia.aun(), new FieldEntry(schema.aia, new ValueCodec(bon)));
        a.Add(schema.alf.aun(), new FieldEntry(schema.alf, new ValueCodec(bfr)));
        a.Add(schema.afv.aun(), new FieldEntry(schema.afv, new ValueCodec(bju)));
        a.Add(schema.ags.aun(), new FieldEntry(schema.ags, new ValueCodec(bsw)));
        a.Add(schema.afc.aun(), new FieldEntry(schema.afc, new ValueCodec(bni)));
        a.Add(schema.alt.aun(), new FieldEntry(schema.alt, new ValueCodec(bjh)));
        a.Add(schema.amp.aun(), new FieldEntry(schema.amp, new ValueCodec(bhl)));
        a.Add(schema.aja.aun(), new FieldEntry(schema.aja, new ValueCodec(bhw)));
        a.Add(schema.ajd.aun(), new FieldEntry(schema.ajd, new ValueCodec(bky)));
        a.Add(schema.anh.aun(), new FieldEntry(schema.anh, new ValueCodec(brp)));
        a.Add(schema.agt.aun(), new FieldEntry(schema.agt, new ValueCodec(biv)));
        a.Add(schema.alx.aun(), new FieldEntry(schema.alx, new ValueCodec(bpy)));
        a.Add(schema.ajn.aun(), new FieldEntry(schema.ajn, new ValueCodec(btf)));
        a.Add(schema.afr.aun(), new FieldEntry(schema.afr, new ValueCodec(brd)));
        a.Add(schema.amm.aun(), new FieldEntry(schema.amm, new ValueCodec(bpt)));
        a.Add(schema.ahl.aun(), new FieldEntry(schema.ahl, new ValueCodec(bja)));
        a.Add(schema.aiu.aun(), new FieldEntry(schema.aiu, new ValueCodec(bpb)));
        a.Add(schema.alk.aun(), new FieldEntry(schema.alk, new ValueCodec(bmo)));
        a.Add(schema.afi.aun(), new FieldEntry(schema.afi, new ValueCodec(bpj)));
        a.Add(schema.aih.aun(), new FieldEntry(schema.aih, new ValueCodec(bhy)));
        // Each codec argument is a method group converted to ValueCodec. Adding a field therefore
        // needs a method whose signature that conversion accepts, and a mismatch shows up as a
        // compile-time error rather than at run time.
        a.Add(schema.ajf.aun(), new FieldEntry(schema.ajf, new ValueCodec(bob)));
        a.Add(schema.ahn.aun(), new FieldEntry(schema.ahn, new ValueCodec(bhf)));
        a.Add(schema.ahf.aun(), new FieldEntry(schema.ahf, new ValueCodec(bkb)));
        a.Add(schema.afh.aun(), new FieldEntry(schema.afh, new ValueCodec(bhz)));
        a.Add(schema.ajy.aun(), new FieldEntry(schema.ajy, new ValueCodec(btg)));
        a.Add(schema.alz.aun(), new FieldEntry(schema.alz, new ValueCodec(bpv)));
        a.Add(schema.alp.aun(), new FieldEntry(schema.alp, new ValueCodec(bnb)));
        a.Add(schema.ang.aun(), new FieldEntry(schema.ang, new ValueCodec(bor)));
        a.Add(schema.ala.aun(), new FieldEntry(schema.ala, new ValueCodec(bhd)));
        a.Add(schema.ama.aun(), new FieldEntry(schema.ama, new ValueCodec(bqp)));
        a.Add(schema.ahj.aun(), new FieldEntry(schema.ahj, new ValueCodec(bsh)));
        a.Add(schema.aji.aun(), new FieldEntry(schema.aji, new ValueCodec(bfy)));
        a.Add(schema.agl.aun(), new FieldEntry(schema.agl, new ValueCodec(bmw)));
        a.Add(schema.ajj.aun(), new FieldEntry(schema.ajj, new ValueCodec(bls)));
        a.Add(schema.aic.aun(), new FieldEntry(schema.aic, new ValueCodec(bgd)));
        a.Add(schema.amk.aun(), new FieldEntry(schema.amk, new ValueCodec(bjq)));
        a.Add(schema.ahz.aun(), new FieldEntry(schema.ahz, new ValueCodec(bog)));
        a.Add(schema.aiz.aun(), new FieldEntry(schema.aiz, new ValueCodec(big)));
        a.Add(schema.agb.aun(), new FieldEntry(schema.agb, new ValueCodec(bsg)));
        a.Add(schema.ahc.aun(), new FieldEntry(schema.ahc, new ValueCodec(bqg)));
        a.Add(schema.ake.aun(), new FieldEntry(schema.ake, new ValueCodec(bhx)));
        a.Add(schema.agg.aun(), new FieldEntry(schema.agg, new ValueCodec(bqc)));
        a.Add(schema.afm.aun(), new FieldEntry(schema.afm, new ValueCodec(bix)));
        a.Add(schema.ahi.aun(), new FieldEntry(schema.ahi, new ValueCodec(bpl)));
        a.Add(schema.ahm.aun(), new FieldEntry(schema.ahm, new ValueCodec(biu)));
        a.Add(schema.ajr.aun(), new FieldEntry(schema.ajr, new ValueCodec(bgx)));
        a.Add(schema.ahs.aun(), new FieldEntry(schema.ahs, new ValueCodec(bfw)));
        a.Add(schema.aiw.aun(), new FieldEntry(schema.aiw, new ValueCodec(bgr)));
        a.Add(schema.als.aun(), new FieldEntry(schema.als, new ValueCodec(bgj)));
        a.Add(schema.afk.aun(), new FieldEntry(schema.afk, new ValueCodec(bqo)));
        // Only keys must be unique. Pairing two different descriptors with the same codec method
        // would be accepted by the dictionary, as would two entries that differ only in their
        // codec.
        a.Add(schema.amh.aun(), new FieldEntry(schema.amh, new ValueCodec(bsl)));
        a.Add(schema.alh.aun(), new FieldEntry(schema.alh, new ValueCodec(bmt)));
        a.Add(schema.alu.aun(), new FieldEntry(schema.alu, new ValueCodec(bpf)));
        a.Add(schema.ajk.aun(), new FieldEntry(schema.ajk, new ValueCodec(bln)));
        a.Add(schema.akj.aun(), new FieldEntry(schema.akj, new ValueCodec(bso)));
        a.Add(schema.ajv.aun(), new FieldEntry(schema.ajv, new ValueCodec(bpd)));
        a.Add(schema.akx.aun(), new FieldEntry(schema.akx, new ValueCodec(bji)));
        a.Add(schema.agu.aun(), new FieldEntry(schema.agu, new ValueCodec(bgm)));
        a.Add(schema.ajm.aun(), new FieldEntry(schema.ajm, new ValueCodec(boj)));
        a.Add(schema.alm.aun(), new FieldEntry(schema.alm, new ValueCodec(bip)));
        a.Add(schema.amd.aun(), new FieldEntry(schema.amd, new ValueCodec(bjf)));
        a.Add(schema.aku.aun(), new FieldEntry(schema.aku, new ValueCodec(bpx)));
        a.Add(schema.akk.aun(), new FieldEntry(schema.akk, new ValueCodec(bro)));
        a.Add(schema.akp.aun(), new FieldEntry(schema.akp, new ValueCodec(bqn)));
        a.Add(schema.air.aun(), new FieldEntry(schema.air, new ValueCodec(bjw)));
        a.Add(schema.agm.aun(), new FieldEntry(schema.agm, new ValueCodec(bqv)));
        a.Add(schema.afu.aun(), new FieldEntry(schema.afu, new ValueCodec(bit)));
        a.Add(schema.ako.aun(), new FieldEntry(schema.ako, new ValueCodec(brn)));
        a.Add(schema.ain.aun(), new FieldEntry(schema.ain, new ValueCodec(bmb)));
        a.Add(schema.ahh.aun(), new FieldEntry(schema.ahh, new ValueCodec(bjz)));
        a.Add(schema.ahu.aun(), new FieldEntry(schema.ahu, new ValueCodec(blx)));
        a.Add(schema.aje.aun(), new FieldEntry(schema.aje, new ValueCodec(bqh)));
        a.Add(schema.alb.aun(), new FieldEntry(schema.alb, new ValueCodec(bha)));
        a.Add(schema.akm.aun(), new FieldEntry(schema.akm, new ValueCodec(blv)));
        a.Add(schema.ahb.aun(), new FieldEntry(schema.ahb, new ValueCodec(bmy)));
        a.Add(schema.afd.aun(), new FieldEntry(schema.afd, new ValueCodec(bih)));
        a.Add(schema.anf.aun(), new FieldEntry(schema.anf, new ValueCodec(bki)));
        a.Add(schema.aht.aun(), new FieldEntry(schema.aht, new ValueCodec(box)));
        a.Add(schema.akf.aun(), new FieldEntry(schema.akf, new ValueCodec(bsi)));
        a.Add(schema.afg.aun(), new FieldEntry(schema.afg, new ValueCodec(bnw)));
        // Adding a field means adding one line here, with its descriptor read from the schema and
        // its own codec method. Its key must not collide with any of the other 204, or Add throws
        // when the table is built.
        a.Add(schema.ajp.aun(), new FieldEntry(schema.ajp, new ValueCodec(bna)));
        a.Add(schema.amo.aun(), new FieldEntry(schema.amo, new ValueCodec(brs)));
        a.Add(schema.agi.aun(), new FieldEntry(schema.agi, new ValueCodec(bsz)));
        a.Add(schema.akb.aun(), new FieldEntry(schema.akb, new ValueCodec(bgh)));
        a.Add(schema.amz.aun(), new FieldEntry(schema.amz, new ValueCodec(bsp)));
        a.Add(schema.amg.aun(), new FieldEntry(schema.amg, new ValueCodec(bik)));
        a.Add(schema.afb.aun(), new FieldEntry(schema.afb, new ValueCodec(bis)));
        a.Add(schema.agq.aun(), new FieldEntry(schema.agq, new ValueCodec(bqm)));
        a.Add(schema.amv.aun(), new FieldEntry(schema.amv, new ValueCodec(bfp)));
        a.Add(schema.akz.aun(), new FieldEntry(schema.akz, new ValueCodec(bjr)));
        a.Add(schema.aie.aun(), new FieldEntry(schema.aie, new ValueCodec(bqw)));
        a.Add(schema.aly.aun(), new FieldEntry(schema.aly, new ValueCodec(bpq)));
        a.Add(schema.alj.aun(), new FieldEntry(schema.alj, new ValueCodec(bkh)));
        a.Add(schema.afy.aun(), new FieldEntry(schema.afy, new ValueCodec(bly)));
        a.Add(schema.alq.aun(), new FieldEntry(schema.alq, new ValueCodec(bmi)));
        a.Add(schema.ajt.aun(), new FieldEntry(schema.ajt, new ValueCodec(bje)));
        a.Add(schema.aks.aun(), new FieldEntry(schema.aks, new ValueCodec(bnv)));
        a.Add(schema.akd.aun(), new FieldEntry(schema.akd, new ValueCodec(bqa)));
        a.Add(schema.akh.aun(), new FieldEntry(schema.akh, new ValueCodec(bmq)));
        a.Add(schema.aml.aun(), new FieldEntry(schema.aml, new ValueCodec(boh)));
        // Removing a line drops that key from the table. A caller looking it up would then get a
        // miss (TryGetValue returning false, or KeyNotFoundException from the indexer) instead of
        // this codec.
        a.Add(schema.akc.aun(), new FieldEntry(schema.akc, new ValueCodec(bhn)));
        a.Add(schema.alr.aun(), new FieldEntry(schema.alr, new ValueCodec(bra)));
        a.Add(schema.agx.aun(), new FieldEntry(schema.agx, new ValueCodec(bfq)));
        a.Add(schema.ais.aun(), new FieldEntry(schema.ais, new ValueCodec(bru)));
        a.Add(schema.ahx.aun(), new FieldEntry(schema.ahx, new ValueCodec(bkd)));
        a.Add(schema.akr.aun(), new FieldEntry(schema.akr, new ValueCodec(bid)));
        a.Add(schema.amf.aun(), new FieldEntry(schema.amf, new ValueCodec(bme)));
        a.Add(schema.amy.aun(), new FieldEntry(schema.amy, new ValueCodec(bjk)));
        a.Add(schema.ahp.aun(), new FieldEntry(schema.ahp, new ValueCodec(brh)));
        a.Add(schema.aig.aun(), new FieldEntry(schema.aig, new ValueCodec(bnn)));
        a.Add(schema.ahg.aun(), new FieldEntry(schema.ahg, new ValueCodec(bke)));
        a.Add(schema.ane.aun(), new FieldEntry(schema.ane, new ValueCodec(biz)));
        a.Add(schema.akn.aun(), new FieldEntry(schema.akn, new ValueCodec(bpp)));
        a.Add(schema.amw.aun(), new FieldEntry(schema.amw, new ValueCodec(bpc)));
        a.Add(schema.amn.aun(), new FieldEntry(schema.amn, new ValueCodec(bop)));
        a.Add(schema.aiy.aun(), new FieldEntry(schema.aiy, new ValueCodec(bqk)));
        a.Add(schema.aip.aun(), new FieldEntry(schema.aip, new ValueCodec(blu)));
        a.Add(schema.anb.aun(), new FieldEntry(schema.anb, new ValueCodec(boz)));
        a.Add(schema.ajo.aun(), new FieldEntry(schema.ajo, new ValueCodec(bqz)));
        a.Add(schema.ahr.aun(), new FieldEntry(schema.ahr, new ValueCodec(bin)));
        a.Add(schema.afa.aun(), new FieldEntry(schema.afa, new ValueCodec(bjv)));
        a.Add(schema.ale.aun(), new FieldEntry(schema.ale, new ValueCodec(bkk)));
        a.Add(schema.afe.aun(), new FieldEntry(schema.afe, new ValueCodec(blr)));
        a.Add(schema.ajg.aun(), new FieldEntry(schema.ajg, new ValueCodec(bnq)));
        a.Add(schema.aiv.aun(), new FieldEntry(schema.aiv, new ValueCodec(bhk)));
        a.Add(schema.afw.aun(), new FieldEntry(schema.afw, new ValueCodec(bpo)));
        a.Add(schema.aif.aun(), new FieldEntry(schema.aif, new ValueCodec(bsf)));
        a.Add(schema.afl.aun(), new FieldEntry(schema.afl, new ValueCodec(bhu)));
        a.Add(schema.amc.aun(), new FieldEntry(schema.amc, new ValueCodec(bkw)));
        a.Add(schema.ahy.aun(), new FieldEntry(schema.ahy, new ValueCodec(bno)));
        a.Add(schema.afz.aun(), new FieldEntry(schema.afz, new ValueCodec(bqt)));
        a.Add(schema.all.aun(), new FieldEntry(schema.all, new ValueCodec(bqx)));
        a.Add(schema.anc.aun(), new FieldEntry(schema.anc, new ValueCodec(bkp)));
        a.Add(schema.agw.aun(), new FieldEntry(schema.agw, new ValueCodec(brq)));
        a.Add(schema.ajz.aun(), new FieldEntry(schema.ajz, new ValueCodec(bmk)));
        a.Add(schema.agk.aun(), new FieldEntry(schema.agk, new ValueCodec(bfz)));
        a.Add(schema.aky.aun(), new FieldEntry(schema.aky, new ValueCodec(bim)));
        a.Add(schema.aln.aun(), new FieldEntry(schema.aln, new ValueCodec(bmc)));
        a.Add(schema.amt.aun(), new FieldEntry(schema.amt, new ValueCodec(bnr)));
        a.Add(schema.aij.aun(), new FieldEntry(schema.aij, new ValueCodec(bhg)));
        a.Add(schema.aju.aun(), new FieldEntry(schema.aju, new ValueCodec(bpn)));
        a.Add(schema.ald.aun(), new FieldEntry(schema.ald, new ValueCodec(bkf)));
        // After this last insertion the dictionary holds 205 entries, still within the 256
        // reserved at construction.
        a.Add(schema.aib.aun(), new FieldEntry(schema.aib, new ValueCodec(bnm)));
        // The dictionary is returned as is and remains mutable. Since each call builds a new one,
        // a caller that adds or removes entries changes only the table it was given.
        return a;
    }
}
