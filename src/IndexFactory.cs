/*
 * Builds a fresh lookup table from an integer key to a Slot for a fixed list of tokens in the
 * given TokenTable. Each line takes one token, computes its key with ais(), and stores a Slot that
 * pairs that token with an instance kept in a static Registry field. A Registry field is filled
 * the first time it is needed and reused after that. So every call returns a new dictionary, but
 * all of those dictionaries share the same registry instances. Because the code uses Add, any two
 * tokens with the same key make the whole build throw.
 */
using System.Collections.Generic;

sealed partial class IndexFactory
{
	/// <summary>
	/// Gets its result by 205 straight-line Add calls with no loop or condition. Any exception
	/// stops the build, and the caller gets no partial dictionary. If tokens is a null reference,
	/// the first member access throws before any Registry field is read or written.
	/// </summary>
	static Dictionary<int, Slot> BuildIndex(TokenTable tokens)
	{
		// The starting capacity of 256 is above the 205 entries added below, so the table is never
		// resized while it is being filled. If the list grows past 256, the dictionary still works
		// but grows its internal storage during the build.
		Dictionary<int, Slot> index = new(256);
		// Every line follows one pattern. The same token is read twice: once for the key through
		// ais(), and once as the first constructor argument of the Slot. That keeps each key next
		// to the token it came from. The key is evaluated before the value, so if ais() throws,
		// this line's Registry field is left untouched.
		index.Add(tokens.Token112.ais(), new(tokens.Token112, Registry.Slot005 ??= new(cjo)));
		// Worked example of the lazy fill. On the first call Slot160 is null, so an instance is
		// built from cjh, stored in Slot160, and passed into the new Slot. On a second call
		// Slot160 is already set, so the stored instance is reused and cjh is not consulted again.
		index.Add(tokens.Token036.ais(), new(tokens.Token036, Registry.Slot160 ??= new(cjh)));
		// The value expression, including the registry assignment, runs before Add checks the key.
		// So a duplicate key here would throw only after Slot185 had already been assigned. That
		// assignment persists in the static Registry even though this call returns nothing.
		index.Add(tokens.Token008.ais(), new(tokens.Token008, Registry.Slot185 ??= new(cgs)));
		// The Token numbers and Slot numbers on one line follow no common order. The pairing
		// written on each line, and nothing else, decides which registry instance goes with which
		// token. Moving an argument between lines changes the mapping without any compile error,
		// as long as the types still match.
		index.Add(tokens.Token199.ais(), new(tokens.Token199, Registry.Slot013 ??= new(bys)));
		index.Add(tokens.Token204.ais(), new(tokens.Token204, Registry.Slot049 ??= new(cee)));
		index.Add(tokens.Token130.ais(), new(tokens.Token130, Registry.Slot152 ??= new(cdl)));
		index.Add(tokens.Token189.ais(), new(tokens.Token189, Registry.Slot151 ??= new(bww)));
		index.Add(tokens.Token015.ais(), new(tokens.Token015, Registry.Slot199 ??= new(cik)));
		index.Add(tokens.Token044.ais(), new(tokens.Token044, Registry.Slot198 ??= new(cdu)));
		index.Add(tokens.Token017.ais(), new(tokens.Token017, Registry.Slot056 ??= new(ckc)));
		index.Add(tokens.Token058.ais(), new(tokens.Token058, Registry.Slot123 ??= new(bwr)));
		index.Add(tokens.Token050.ais(), new(tokens.Token050, Registry.Slot051 ??= new(cer)));
		index.Add(tokens.Token146.ais(), new(tokens.Token146, Registry.Slot136 ??= new(bzk)));
		index.Add(tokens.Token113.ais(), new(tokens.Token113, Registry.Slot022 ??= new(byf)));
		index.Add(tokens.Token161.ais(), new(tokens.Token161, Registry.Slot058 ??= new(cgu)));
		index.Add(tokens.Token177.ais(), new(tokens.Token177, Registry.Slot010 ??= new(ccg)));
		index.Add(tokens.Token205.ais(), new(tokens.Token205, Registry.Slot181 ??= new(cep)));
		index.Add(tokens.Token117.ais(), new(tokens.Token117, Registry.Slot144 ??= new(bwx)));
		index.Add(tokens.Token123.ais(), new(tokens.Token123, Registry.Slot021 ??= new(byj)));
		index.Add(tokens.Token057.ais(), new(tokens.Token057, Registry.Slot195 ??= new(cjr)));
		index.Add(tokens.Token016.ais(), new(tokens.Token016, Registry.Slot168 ??= new(cfe)));
		index.Add(tokens.Token182.ais(), new(tokens.Token182, Registry.Slot171 ??= new(bxf)));
		index.Add(tokens.Token105.ais(), new(tokens.Token105, Registry.Slot131 ??= new(chj)));
		index.Add(tokens.Token031.ais(), new(tokens.Token031, Registry.Slot146 ??= new(byq)));
		index.Add(tokens.Token007.ais(), new(tokens.Token007, Registry.Slot193 ??= new(cag)));
		index.Add(tokens.Token169.ais(), new(tokens.Token169, Registry.Slot133 ??= new(bwm)));
		index.Add(tokens.Token128.ais(), new(tokens.Token128, Registry.Slot176 ??= new(cav)));
		index.Add(tokens.Token180.ais(), new(tokens.Token180, Registry.Slot173 ??= new(byz)));
		index.Add(tokens.Token213.ais(), new(tokens.Token213, Registry.Slot092 ??= new(caw)));
		index.Add(tokens.Token004.ais(), new(tokens.Token004, Registry.Slot108 ??= new(bzo)));
		index.Add(tokens.Token039.ais(), new(tokens.Token039, Registry.Slot115 ??= new(cdw)));
		// Each line makes a new Slot object, so results from separate calls hold different Slot
		// values that refer to the same underlying registry instance. Code that changes state
		// inside that shared instance sees the change through every index built so far.
		index.Add(tokens.Token079.ais(), new(tokens.Token079, Registry.Slot118 ??= new(bza)));
		index.Add(tokens.Token165.ais(), new(tokens.Token165, Registry.Slot140 ??= new(cjz)));
		index.Add(tokens.Token104.ais(), new(tokens.Token104, Registry.Slot143 ??= new(ceu)));
		index.Add(tokens.Token109.ais(), new(tokens.Token109, Registry.Slot083 ??= new(cdz)));
		index.Add(tokens.Token135.ais(), new(tokens.Token135, Registry.Slot095 ??= new(ceq)));
		index.Add(tokens.Token028.ais(), new(tokens.Token028, Registry.Slot014 ??= new(cdb)));
		index.Add(tokens.Token164.ais(), new(tokens.Token164, Registry.Slot114 ??= new(cdx)));
		index.Add(tokens.Token011.ais(), new(tokens.Token011, Registry.Slot142 ??= new(ckb)));
		index.Add(tokens.Token069.ais(), new(tokens.Token069, Registry.Slot081 ??= new(byu)));
		index.Add(tokens.Token125.ais(), new(tokens.Token125, Registry.Slot154 ??= new(cfx)));
		index.Add(tokens.Token094.ais(), new(tokens.Token094, Registry.Slot043 ??= new(bwv)));
		index.Add(tokens.Token121.ais(), new(tokens.Token121, Registry.Slot179 ??= new(byt)));
		index.Add(tokens.Token098.ais(), new(tokens.Token098, Registry.Slot061 ??= new(byw)));
		index.Add(tokens.Token149.ais(), new(tokens.Token149, Registry.Slot130 ??= new(cea)));
		index.Add(tokens.Token049.ais(), new(tokens.Token049, Registry.Slot161 ??= new(bwq)));
		index.Add(tokens.Token215.ais(), new(tokens.Token215, Registry.Slot145 ??= new(ces)));
		index.Add(tokens.Token102.ais(), new(tokens.Token102, Registry.Slot037 ??= new(cak)));
		index.Add(tokens.Token085.ais(), new(tokens.Token085, Registry.Slot073 ??= new(bzp)));
		index.Add(tokens.Token191.ais(), new(tokens.Token191, Registry.Slot027 ??= new(cge)));
		index.Add(tokens.Token106.ais(), new(tokens.Token106, Registry.Slot039 ??= new(cfr)));
		index.Add(tokens.Token190.ais(), new(tokens.Token190, Registry.Slot110 ??= new(ciy)));
		index.Add(tokens.Token188.ais(), new(tokens.Token188, Registry.Slot178 ??= new(cad)));
		index.Add(tokens.Token065.ais(), new(tokens.Token065, Registry.Slot062 ??= new(bzd)));
		index.Add(tokens.Token018.ais(), new(tokens.Token018, Registry.Slot026 ??= new(ccw)));
		index.Add(tokens.Token095.ais(), new(tokens.Token095, Registry.Slot109 ??= new(cfu)));
		index.Add(tokens.Token115.ais(), new(tokens.Token115, Registry.Slot098 ??= new(cdj)));
		index.Add(tokens.Token073.ais(), new(tokens.Token073, Registry.Slot090 ??= new(cip)));
		index.Add(tokens.Token160.ais(), new(tokens.Token160, Registry.Slot119 ??= new(ccn)));
		index.Add(tokens.Token209.ais(), new(tokens.Token209, Registry.Slot036 ??= new(bxt)));
		index.Add(tokens.Token207.ais(), new(tokens.Token207, Registry.Slot174 ??= new(bzl)));
		index.Add(tokens.Token152.ais(), new(tokens.Token152, Registry.Slot004 ??= new(cco)));
		index.Add(tokens.Token171.ais(), new(tokens.Token171, Registry.Slot107 ??= new(cjf)));
		index.Add(tokens.Token163.ais(), new(tokens.Token163, Registry.Slot192 ??= new(cfw)));
		index.Add(tokens.Token176.ais(), new(tokens.Token176, Registry.Slot093 ??= new(cju)));
		index.Add(tokens.Token131.ais(), new(tokens.Token131, Registry.Slot070 ??= new(chm)));
		index.Add(tokens.Token119.ais(), new(tokens.Token119, Registry.Slot175 ??= new(ccy)));
		index.Add(tokens.Token083.ais(), new(tokens.Token083, Registry.Slot094 ??= new(bye)));
		index.Add(tokens.Token147.ais(), new(tokens.Token147, Registry.Slot124 ??= new(byy)));
		// Add throws ArgumentException when a key is already present, so the order of these lines
		// decides where a collision is reported. For example, if Token054 computed the same key as
		// Token211 above it, the build would stop at the Token054 entry. Slot008 and Slot186 would
		// both already be assigned.
		index.Add(tokens.Token211.ais(), new(tokens.Token211, Registry.Slot008 ??= new(cfa)));
		index.Add(tokens.Token054.ais(), new(tokens.Token054, Registry.Slot186 ??= new(cbe)));
		index.Add(tokens.Token014.ais(), new(tokens.Token014, Registry.Slot054 ??= new(cbu)));
		index.Add(tokens.Token009.ais(), new(tokens.Token009, Registry.Slot201 ??= new(ccq)));
		index.Add(tokens.Token170.ais(), new(tokens.Token170, Registry.Slot197 ??= new(cgc)));
		index.Add(tokens.Token029.ais(), new(tokens.Token029, Registry.Slot015 ??= new(cbg)));
		index.Add(tokens.Token153.ais(), new(tokens.Token153, Registry.Slot063 ??= new(ccz)));
		index.Add(tokens.Token010.ais(), new(tokens.Token010, Registry.Slot076 ??= new(bxx)));
		index.Add(tokens.Token002.ais(), new(tokens.Token002, Registry.Slot111 ??= new(chp)));
		index.Add(tokens.Token134.ais(), new(tokens.Token134, Registry.Slot190 ??= new(cem)));
		index.Add(tokens.Token101.ais(), new(tokens.Token101, Registry.Slot158 ??= new(chq)));
		index.Add(tokens.Token043.ais(), new(tokens.Token043, Registry.Slot135 ??= new(cgj)));
		index.Add(tokens.Token159.ais(), new(tokens.Token159, Registry.Slot202 ??= new(chi)));
		index.Add(tokens.Token093.ais(), new(tokens.Token093, Registry.Slot204 ??= new(cch)));
		index.Add(tokens.Token087.ais(), new(tokens.Token087, Registry.Slot166 ??= new(cbf)));
		index.Add(tokens.Token006.ais(), new(tokens.Token006, Registry.Slot167 ??= new(cgx)));
		index.Add(tokens.Token206.ais(), new(tokens.Token206, Registry.Slot052 ??= new(cas)));
		index.Add(tokens.Token100.ais(), new(tokens.Token100, Registry.Slot147 ??= new(cdf)));
		index.Add(tokens.Token111.ais(), new(tokens.Token111, Registry.Slot072 ??= new(cis)));
		index.Add(tokens.Token133.ais(), new(tokens.Token133, Registry.Slot117 ??= new(cjy)));
		index.Add(tokens.Token076.ais(), new(tokens.Token076, Registry.Slot075 ??= new(cgd)));
		index.Add(tokens.Token067.ais(), new(tokens.Token067, Registry.Slot032 ??= new(bxo)));
		index.Add(tokens.Token173.ais(), new(tokens.Token173, Registry.Slot078 ??= new(cgo)));
		index.Add(tokens.Token151.ais(), new(tokens.Token151, Registry.Slot156 ??= new(cka)));
		index.Add(tokens.Token103.ais(), new(tokens.Token103, Registry.Slot196 ??= new(cck)));
		index.Add(tokens.Token051.ais(), new(tokens.Token051, Registry.Slot046 ??= new(bxu)));
		index.Add(tokens.Token001.ais(), new(tokens.Token001, Registry.Slot200 ??= new(bzr)));
		index.Add(tokens.Token078.ais(), new(tokens.Token078, Registry.Slot033 ??= new(cce)));
		index.Add(tokens.Token136.ais(), new(tokens.Token136, Registry.Slot132 ??= new(ccr)));
		index.Add(tokens.Token150.ais(), new(tokens.Token150, Registry.Slot059 ??= new(chd)));
		index.Add(tokens.Token162.ais(), new(tokens.Token162, Registry.Slot053 ??= new(cio)));
		index.Add(tokens.Token088.ais(), new(tokens.Token088, Registry.Slot183 ??= new(cfm)));
		index.Add(tokens.Token118.ais(), new(tokens.Token118, Registry.Slot099 ??= new(cai)));
		index.Add(tokens.Token013.ais(), new(tokens.Token013, Registry.Slot071 ??= new(cat)));
		index.Add(tokens.Token110.ais(), new(tokens.Token110, Registry.Slot113 ??= new(bya)));
		index.Add(tokens.Token086.ais(), new(tokens.Token086, Registry.Slot031 ??= new(bzu)));
		index.Add(tokens.Token197.ais(), new(tokens.Token197, Registry.Slot103 ??= new(bxj)));
		index.Add(tokens.Token084.ais(), new(tokens.Token084, Registry.Slot112 ??= new(cca)));
		index.Add(tokens.Token174.ais(), new(tokens.Token174, Registry.Slot067 ??= new(chw)));
		index.Add(tokens.Token080.ais(), new(tokens.Token080, Registry.Slot057 ??= new(cgh)));
		index.Add(tokens.Token068.ais(), new(tokens.Token068, Registry.Slot180 ??= new(cji)));
		index.Add(tokens.Token137.ais(), new(tokens.Token137, Registry.Slot102 ??= new(cds)));
		// A Registry field already set by other code before this method runs is kept as it is. The
		// ??= only assigns when the field is null, so whatever was stored there earlier is wrapped
		// instead of a new instance built from ciz.
		index.Add(tokens.Token040.ais(), new(tokens.Token040, Registry.Slot011 ??= new(ciz)));
		index.Add(tokens.Token129.ais(), new(tokens.Token129, Registry.Slot060 ??= new(bwz)));
		index.Add(tokens.Token145.ais(), new(tokens.Token145, Registry.Slot018 ??= new(cdo)));
		index.Add(tokens.Token132.ais(), new(tokens.Token132, Registry.Slot096 ??= new(cdq)));
		index.Add(tokens.Token179.ais(), new(tokens.Token179, Registry.Slot188 ??= new(chs)));
		index.Add(tokens.Token140.ais(), new(tokens.Token140, Registry.Slot153 ??= new(bzt)));
		index.Add(tokens.Token193.ais(), new(tokens.Token193, Registry.Slot020 ??= new(cei)));
		index.Add(tokens.Token032.ais(), new(tokens.Token032, Registry.Slot203 ??= new(cfd)));
		index.Add(tokens.Token175.ais(), new(tokens.Token175, Registry.Slot127 ??= new(byp)));
		index.Add(tokens.Token003.ais(), new(tokens.Token003, Registry.Slot009 ??= new(cil)));
		index.Add(tokens.Token090.ais(), new(tokens.Token090, Registry.Slot079 ??= new(cdt)));
		index.Add(tokens.Token200.ais(), new(tokens.Token200, Registry.Slot016 ??= new(cej)));
		index.Add(tokens.Token048.ais(), new(tokens.Token048, Registry.Slot048 ??= new(cja)));
		index.Add(tokens.Token099.ais(), new(tokens.Token099, Registry.Slot162 ??= new(caq)));
		index.Add(tokens.Token184.ais(), new(tokens.Token184, Registry.Slot121 ??= new(cit)));
		index.Add(tokens.Token041.ais(), new(tokens.Token041, Registry.Slot088 ??= new(bxz)));
		index.Add(tokens.Token186.ais(), new(tokens.Token186, Registry.Slot097 ??= new(cen)));
		index.Add(tokens.Token019.ais(), new(tokens.Token019, Registry.Slot104 ??= new(byn)));
		index.Add(tokens.Token122.ais(), new(tokens.Token122, Registry.Slot042 ??= new(byx)));
		index.Add(tokens.Token081.ais(), new(tokens.Token081, Registry.Slot122 ??= new(cba)));
		index.Add(tokens.Token195.ais(), new(tokens.Token195, Registry.Slot157 ??= new(cet)));
		index.Add(tokens.Token082.ais(), new(tokens.Token082, Registry.Slot128 ??= new(cct)));
		index.Add(tokens.Token201.ais(), new(tokens.Token201, Registry.Slot080 ??= new(cdc)));
		index.Add(tokens.Token062.ais(), new(tokens.Token062, Registry.Slot139 ??= new(bxm)));
		index.Add(tokens.Token072.ais(), new(tokens.Token072, Registry.Slot165 ??= new(bym)));
		// The pattern is the same as above. The token again supplies both the key and the Slot's
		// first argument, and Slot155 is filled from cbo only while it is null.
		index.Add(tokens.Token192.ais(), new(tokens.Token192,	Registry.Slot155 ??= new(cbo)));
		index.Add(tokens.Token141.ais(), new(tokens.Token141,	Registry.Slot120 ??= new(bxh)));
		index.Add(tokens.Token061.ais(), new(tokens.Token061,	Registry.Slot066 ??= new(cdi)));
		index.Add(tokens.Token166.ais(), new(tokens.Token166,	Registry.Slot149 ??= new(car)));
		index.Add(tokens.Token052.ais(), new(tokens.Token052,	Registry.Slot050 ??= new(cbs)));
		index.Add(tokens.Token075.ais(), new(tokens.Token075,	Registry.Slot002 ??= new(bws)));
		index.Add(tokens.Token077.ais(), new(tokens.Token077,	Registry.Slot025 ??= new(caf)));
		index.Add(tokens.Token155.ais(), new(tokens.Token155,	Registry.Slot034 ??= new(chb)));
		index.Add(tokens.Token042.ais(), new(tokens.Token042,	Registry.Slot012 ??= new(caz)));
		index.Add(tokens.Token142.ais(), new(tokens.Token142,	Registry.Slot084 ??= new(bzz)));
		index.Add(tokens.Token027.ais(), new(tokens.Token027,	Registry.Slot065 ??= new(cdp)));
		index.Add(tokens.Token120.ais(), new(tokens.Token120,	Registry.Slot038 ??= new(cbh)));
		index.Add(tokens.Token157.ais(), new(tokens.Token157,	Registry.Slot003 ??= new(bzm)));
		index.Add(tokens.Token071.ais(), new(tokens.Token071,	Registry.Slot024 ??= new(cel)));
		index.Add(tokens.Token168.ais(), new(tokens.Token168,	Registry.Slot194 ??= new(cfz)));
		index.Add(tokens.Token172.ais(), new(tokens.Token172,	Registry.Slot087 ??= new(cgb)));
		index.Add(tokens.Token167.ais(), new(tokens.Token167,	Registry.Slot082 ??= new(cbx)));
		index.Add(tokens.Token096.ais(), new(tokens.Token096,	Registry.Slot138 ??= new(cgp)));
		index.Add(tokens.Token012.ais(), new(tokens.Token012,	Registry.Slot045 ??= new(cfk)));
		index.Add(tokens.Token114.ais(), new(tokens.Token114,	Registry.Slot163 ??= new(bzw)));
		index.Add(tokens.Token053.ais(), new(tokens.Token053,	Registry.Slot170 ??= new(bxl)));
		index.Add(tokens.Token107.ais(), new(tokens.Token107,	Registry.Slot125 ??= new(cde)));
		index.Add(tokens.Token138.ais(), new(tokens.Token138,	Registry.Slot169 ??= new(cbz)));
		index.Add(tokens.Token187.ais(), new(tokens.Token187,	Registry.Slot074 ??= new(bxd)));
		index.Add(tokens.Token074.ais(), new(tokens.Token074,	Registry.Slot017 ??= new(bwp)));
		// The same registry field can be reached through any index this method returns. Replacing
		// the value in a field such as Slot189 after an index is built does not change Slots
		// already created, because each Slot received the instance read at the time of its own
		// Add.
		index.Add(tokens.Token148.ais(), new(tokens.Token148,	Registry.Slot189 ??= new(cie)));
		index.Add(tokens.Token030.ais(), new(tokens.Token030,	Registry.Slot177 ??= new(byd)));
		index.Add(tokens.Token185.ais(), new(tokens.Token185,	Registry.Slot069 ??= new(bxr)));
		index.Add(tokens.Token144.ais(), new(tokens.Token144,	Registry.Slot182 ??= new(ccu)));
		index.Add(tokens.Token194.ais(), new(tokens.Token194,	Registry.Slot007 ??= new(cdn)));
		index.Add(tokens.Token198.ais(), new(tokens.Token198,	Registry.Slot085 ??= new(cia)));
		index.Add(tokens.Token091.ais(), new(tokens.Token091,	Registry.Slot006 ??= new(cbi)));
		index.Add(tokens.Token116.ais(), new(tokens.Token116,	Registry.Slot068 ??= new(cec)));
		index.Add(tokens.Token024.ais(), new(tokens.Token024,	Registry.Slot106 ??= new(byc)));
		index.Add(tokens.Token181.ais(), new(tokens.Token181,	Registry.Slot148 ??= new(bzy)));
		index.Add(tokens.Token196.ais(), new(tokens.Token196,	Registry.Slot101 ??= new(cfn)));
		index.Add(tokens.Token154.ais(), new(tokens.Token154,	Registry.Slot040 ??= new(cft)));
		index.Add(tokens.Token055.ais(), new(tokens.Token055,	Registry.Slot159 ??= new(ciu)));
		index.Add(tokens.Token035.ais(), new(tokens.Token035,	Registry.Slot086 ??= new(civ)));
		index.Add(tokens.Token210.ais(), new(tokens.Token210,	Registry.Slot030 ??= new(cap)));
		index.Add(tokens.Token143.ais(), new(tokens.Token143,	Registry.Slot044 ??= new(cfb)));
		index.Add(tokens.Token023.ais(), new(tokens.Token023,	Registry.Slot029 ??= new(cbv)));
		index.Add(tokens.Token063.ais(), new(tokens.Token063,	Registry.Slot047 ??= new(bzb)));
		index.Add(tokens.Token038.ais(), new(tokens.Token038,	Registry.Slot137 ??= new(cid)));
		index.Add(tokens.Token033.ais(), new(tokens.Token033,	Registry.Slot129 ??= new(cir)));
		index.Add(tokens.Token056.ais(), new(tokens.Token056,	Registry.Slot077 ??= new(bxa)));
		index.Add(tokens.Token183.ais(), new(tokens.Token183,	Registry.Slot164 ??= new(cay)));
		index.Add(tokens.Token046.ais(), new(tokens.Token046,	Registry.Slot187 ??= new(cgq)));
		index.Add(tokens.Token092.ais(), new(tokens.Token092,	Registry.Slot116 ??= new(cjw)));
		index.Add(tokens.Token097.ais(), new(tokens.Token097,	Registry.Slot184 ??= new(cff)));
		index.Add(tokens.Token022.ais(), new(tokens.Token022,	Registry.Slot191 ??= new(cdh)));
		index.Add(tokens.Token108.ais(), new(tokens.Token108,	Registry.Slot150 ??= new(cgn)));
		index.Add(tokens.Token021.ais(), new(tokens.Token021,	Registry.Slot172 ??= new(chv)));
		index.Add(tokens.Token158.ais(), new(tokens.Token158,	Registry.Slot141 ??= new(caj)));
		index.Add(tokens.Token214.ais(), new(tokens.Token214,	Registry.Slot019 ??= new(cey)));
		index.Add(tokens.Token034.ais(), new(tokens.Token034,	Registry.Slot041 ??= new(cae)));
		index.Add(tokens.Token020.ais(), new(tokens.Token020,	Registry.Slot055 ??= new(bxw)));
		index.Add(tokens.Token089.ais(), new(tokens.Token089,	Registry.Slot064 ??= new(cdr)));
		index.Add(tokens.Token202.ais(), new(tokens.Token202,	Registry.Slot001 ??= new(cew)));
		index.Add(tokens.Token070.ais(), new(tokens.Token070,	Registry.Slot089 ??= new(chk)));
		index.Add(tokens.Token060.ais(), new(tokens.Token060,	Registry.Slot105 ??= new(cig)));
		// Like every other line, this entry depends on Token005.ais() giving a key that no earlier
		// line produced. Adding a new token anywhere in this list needs the same check, or every
		// call to this method will throw.
		index.Add(tokens.Token005.ais(), new(tokens.Token005, Registry.Slot134 ??= new(ccv)));
		index.Add(tokens.Token127.ais(), new(tokens.Token127,	Registry.Slot028 ??= new(cfq)));
		index.Add(tokens.Token064.ais(), new(tokens.Token064,	Registry.Slot100 ??= new(cab)));
		index.Add(tokens.Token203.ais(), new(tokens.Token203,	Registry.Slot023 ??= new(bxk)));
		index.Add(tokens.Token059.ais(), new(tokens.Token059,	Registry.Slot091 ??= new(chy)));
		index.Add(tokens.Token139.ais(), new(tokens.Token139,	Registry.Slot205 ??= new(cjx)));
		index.Add(tokens.Token045.ais(), new(tokens.Token045,	Registry.Slot126 ??= new(cby)));
		// This is the last entry. After it, the dictionary holds exactly one Slot per line above,
		// 205 in all, provided no Add threw along the way.
		index.Add(tokens.Token208.ais(), new(tokens.Token208,	Registry.Slot035 ??= new(can)));
		// The dictionary is returned to the caller and not kept in any field here. Each caller
		// owns its own table, and only the registry instances inside the Slots are shared.
		return index;
	}
}
