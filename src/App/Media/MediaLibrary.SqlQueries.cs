/*
 * Holds a fixed set of strings for the media library as public static fields, each filled by
 * calling StringTable.ReadString with an integer argument. The runtime runs these initializers
 * once, top to bottom, when the type first initializes. Plain Text fields store the result of a
 * single read. Joined fields append a further read to an earlier field, so one shared prefix
 * serves several variants. Because of that dependency, every base field has to stay declared above
 * the Joined fields that read it.
 */
using System;

namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        private partial class SqlQueries {
						/// <summary>
						/// There is no static constructor, so the runtime may run all of these
						/// initializers at any point before the first static field is read, not
						/// necessarily at the moment of that read. Every ReadString call runs in
						/// the same pass. If any call throws, the runtime wraps the error in a
						/// TypeInitializationException. Every later access to any field of the type
						/// then fails the same way, not just access to the field whose read failed.
						/// </summary>
						public static string Text001 = StringTable.ReadString(24919);
						/// <summary>
						/// Text001 is the prefix for this field and the next one. If Text001 were
						/// moved below this line, it would still be null when this initializer
						/// runs. C# string concatenation treats null as empty, so the field would
						/// hold only the suffix, and nothing would raise an error.
						/// </summary>
						public static string JoinedText002 = Text001 + StringTable.ReadString(24998);
						/// <summary>
						/// The two suffix arguments used here, 24998 and 25043, are appended again
						/// to Text004 and to Text009. Each base therefore gets a matching pair of
						/// variants.
						/// </summary>
						public static string JoinedText003 = Text001 + StringTable.ReadString(25043);
						public static string Text004 = StringTable.ReadString(25128);
						public static string JoinedText005 = Text004 + StringTable.ReadString(24998);
						public static string JoinedText006 = Text004 + StringTable.ReadString(25043);
						/// <summary>
						/// Text007 has a single variant, built on the next line from the 25296
						/// suffix.
						/// </summary>
						public static string Text007 = StringTable.ReadString(25197);
						public static string JoinedText008 = Text007 + StringTable.ReadString(25296);
						/// <summary>
						/// Text009 is read here, but its Joined variants appear only after Text010
						/// through Text015. Fields declared in between have no effect on them,
						/// because each Joined field reads only its own base.
						/// </summary>
						public static string Text009 = StringTable.ReadString(25337);
						public static string Text010 = StringTable.ReadString(27545);
						public static string Text011 = StringTable.ReadString(27654);
						public static string Text012 = StringTable.ReadString(27751);
						public static string Text013 = StringTable.ReadString(28161);
						public static string Text014 = StringTable.ReadString(28295);
						public static string Text015 = StringTable.ReadString(28380);
						public static string JoinedText016 = Text009 + StringTable.ReadString(24998);
						public static string JoinedText017 = Text009 + StringTable.ReadString(25043);
						/// <summary>
						/// This third suffix, 28471, appears only with Text009. The other two bases
						/// that share the 24998/25043 pair get two variants rather than three.
						/// </summary>
						public static string JoinedText018 = Text009 + StringTable.ReadString(28471);
						public static string Text019 = StringTable.ReadString(28502);
						public static string Text020 = StringTable.ReadString(28946);
						public static string Text021 = StringTable.ReadString(29045);
						public static string Text022 = StringTable.ReadString(29457);
						/// <summary>
						/// The 20645 suffix is appended to Text022 here. It is appended again to
						/// Text034, Text049, Text070, Text080 and Text119 further down, so each of
						/// those bases has a variant ending in the same read.
						/// </summary>
						public static string JoinedText023 = Text022 + StringTable.ReadString(20645);
						public static string JoinedText024 = Text022 + StringTable.ReadString(30189);
						public static string JoinedText025 = Text022 + StringTable.ReadString(30248);
						public static string JoinedText026 = Text022 + StringTable.ReadString(30311);
						public static string Text027 = StringTable.ReadString(30479);
						public static string Text028 = StringTable.ReadString(30625);
						public static string Text029 = StringTable.ReadString(30668);
						public static string Text030 = StringTable.ReadString(30751);
						public static string Text031 = StringTable.ReadString(30854);
						public static string Text032 = StringTable.ReadString(30975);
						public static string Text033 = StringTable.ReadString(31050);
						public static string Text034 = StringTable.ReadString(31125);
						/// <summary>
						/// The 31313 suffix is shared by six bases: Text034, Text049, Text070,
						/// Text080, Text119 and Text123. The 31374 suffix on the next line is
						/// shared by Text034 and Text119.
						/// </summary>
						public static string JoinedText035 = Text034 + StringTable.ReadString(31313);
						public static string JoinedText036 = Text034 + StringTable.ReadString(31374);
						public static string Text037 = StringTable.ReadString(31413);
						public static string Text038 = StringTable.ReadString(31510);
						public static string Text039 = StringTable.ReadString(31708);
						public static string Text040 = StringTable.ReadString(31918);
						public static string Text041 = StringTable.ReadString(32188);
						public static string Text042 = StringTable.ReadString(32412);
						public static string Text043 = StringTable.ReadString(32588);
						public static string Text044 = StringTable.ReadString(32754);
						public static string Text045 = StringTable.ReadString(32819);
						public static string Text046 = StringTable.ReadString(32898);
						public static string Text047 = StringTable.ReadString(33007);
						public static string Text048 = StringTable.ReadString(33543);
						public static string Text049 = StringTable.ReadString(33765);
						/// <summary>
						/// These seven suffixes, 34363 through 34968, are appended to Text049 here.
						/// The same seven arguments are appended to Text070 in the same order
						/// below. For example, JoinedText050 and JoinedText071 both add 34363, and
						/// JoinedText056 and JoinedText077 both add 34968.
						/// </summary>
						public static string JoinedText050 = Text049 + StringTable.ReadString(34363);
						public static string JoinedText051 = Text049 + StringTable.ReadString(31313);
						public static string JoinedText052 = Text049 + StringTable.ReadString(34404);
						public static string JoinedText053 = Text049 + StringTable.ReadString(34570);
						public static string JoinedText054 = Text049 + StringTable.ReadString(34738);
						public static string JoinedText055 = Text049 + StringTable.ReadString(34853);
						public static string JoinedText056 = Text049 + StringTable.ReadString(34968);
						public static string Text057 = StringTable.ReadString(35015);
						public static string Text058 = StringTable.ReadString(35110);
						public static string Text059 = StringTable.ReadString(35183);
						public static string Text060 = StringTable.ReadString(35256);
						public static string Text061 = StringTable.ReadString(35456);
						public static string Text062 = StringTable.ReadString(35575);
						public static string Text063 = StringTable.ReadString(35650);
						public static string Text064 = StringTable.ReadString(36740);
						public static string Text065 = StringTable.ReadString(36896);
						public static string Text066 = StringTable.ReadString(37164);
						public static string Text067 = StringTable.ReadString(37310);
						public static string Text068 = StringTable.ReadString(37516);
						public static string Text069 = StringTable.ReadString(37716);
						public static string Text070 = StringTable.ReadString(37858);
						/// <summary>
						/// This block mirrors the Text049 block field for field, with Text070 as
						/// the prefix. A suffix argument changed in one block stays unchanged in
						/// the other unless it is edited there too.
						/// </summary>
						public static string JoinedText071 = Text070 + StringTable.ReadString(34363);
						public static string JoinedText072 = Text070 + StringTable.ReadString(31313);
						public static string JoinedText073 = Text070 + StringTable.ReadString(34404);
						public static string JoinedText074 = Text070 + StringTable.ReadString(34570);
						public static string JoinedText075 = Text070 + StringTable.ReadString(34738);
						public static string JoinedText076 = Text070 + StringTable.ReadString(34853);
						public static string JoinedText077 = Text070 + StringTable.ReadString(34968);
						public static string Text078 = StringTable.ReadString(38382);
						public static string Text079 = StringTable.ReadString(39372);
						public static string Text080 = StringTable.ReadString(39568);
						/// <summary>
						/// Text080 gets variants here through JoinedText084, and more at
						/// JoinedText091, JoinedText194 and JoinedText195. Those later ones sit
						/// well below, but they still run after Text080 is set.
						/// </summary>
						public static string JoinedText081 = Text080 + StringTable.ReadString(39892);
						public static string JoinedText082 = Text080 + StringTable.ReadString(31313);
						public static string JoinedText083 = Text080 + StringTable.ReadString(39949);
						public static string JoinedText084 = Text080 + StringTable.ReadString(40042);
						public static string Text085 = StringTable.ReadString(40093);
						public static string Text086 = StringTable.ReadString(40261);
						public static string Text087 = StringTable.ReadString(40370);
						public static string Text088 = StringTable.ReadString(40469);
						public static string Text089 = StringTable.ReadString(40679);
						public static string Text090 = StringTable.ReadString(40768);
						/// <summary>
						/// JoinedText091 and JoinedText092 append the same 40817 suffix to two
						/// different prefixes, Text080 and Text090.
						/// </summary>
						public static string JoinedText091 = Text080 + StringTable.ReadString(40817);
						public static string JoinedText092 = Text090 + StringTable.ReadString(40817);
						public static string Text093 = StringTable.ReadString(40850);
						public static string Text094 = StringTable.ReadString(41396);
						public static string Text095 = StringTable.ReadString(41590);
						public static string Text096 = StringTable.ReadString(41788);
						public static string Text097 = StringTable.ReadString(42028);
						public static string Text098 = StringTable.ReadString(42198);
						public static string Text099 = StringTable.ReadString(42440);
						public static string Text100 = StringTable.ReadString(42612);
						/// <summary>
						/// Text100 gets three variants here and a fourth, JoinedText205, much
						/// further down with the 60835 suffix.
						/// </summary>
						public static string JoinedText101 = Text100 + StringTable.ReadString(42882);
						public static string JoinedText102 = Text100 + StringTable.ReadString(42925);
						public static string JoinedText103 = Text100 + StringTable.ReadString(42986);
						public static string Text104 = StringTable.ReadString(43027);
						public static string Text105 = StringTable.ReadString(43219);
						public static string Text106 = StringTable.ReadString(43373);
						public static string Text107 = StringTable.ReadString(43525);
						public static string Text108 = StringTable.ReadString(43693);
						/// <summary>
						/// JoinedText109 is the only variant built on Text108.
						/// </summary>
						public static string JoinedText109 = Text108 + StringTable.ReadString(43738);
						public static string Text110 = StringTable.ReadString(43801);
						public static string Text111 = StringTable.ReadString(44219);
						public static string Text112 = StringTable.ReadString(44583);
						public static string Text113 = StringTable.ReadString(44735);
						public static string Text114 = StringTable.ReadString(44881);
						public static string Text115 = StringTable.ReadString(45049);
						public static string Text116 = StringTable.ReadString(45152);
						public static string Text117 = StringTable.ReadString(45340);
						/// <summary>
						/// JoinedText118 uses Text115 as its prefix, declared three lines above,
						/// not Text117 directly before it. Each Joined field names its own base,
						/// whatever its position.
						/// </summary>
						public static string JoinedText118 = Text115 + StringTable.ReadString(45526);
						public static string Text119 = StringTable.ReadString(45579);
						/// <summary>
						/// Text119 is the prefix for JoinedText120, 121, 126 and 204. The 45936
						/// suffix is appended both to Text123 (JoinedText125) and to Text119
						/// (JoinedText126).
						/// </summary>
						public static string JoinedText120 = Text119 + StringTable.ReadString(31374);
						public static string JoinedText121 = Text119 + StringTable.ReadString(31313);
						public static string Text122 = StringTable.ReadString(45733);
						public static string Text123 = StringTable.ReadString(45893);
						/// <summary>
						/// Text123 is the prefix for this field and the next one.
						/// </summary>
						public static string JoinedText124 = Text123 + StringTable.ReadString(31313);
						public static string JoinedText125 = Text123 + StringTable.ReadString(45936);
						public static string JoinedText126 = Text119 + StringTable.ReadString(45936);
						public static string Text127 = StringTable.ReadString(45971);
						public static string Text128 = StringTable.ReadString(46241);
						public static string Text129 = StringTable.ReadString(46465);
						public static string Text130 = StringTable.ReadString(46689);
						public static string Text131 = StringTable.ReadString(46792);
						/// <summary>
						/// The three suffixes 46883, 46962 and 47007 are appended to Text131 here.
						/// The same three are appended to Text168 at JoinedText169 through
						/// JoinedText171.
						/// </summary>
						public static string JoinedText132 = Text131 + StringTable.ReadString(46883);
						public static string JoinedText133 = Text131 + StringTable.ReadString(46962);
						public static string JoinedText134 = Text131 + StringTable.ReadString(47007);
						public static string Text135 = StringTable.ReadString(47052);
						public static string Text136 = StringTable.ReadString(47234);
						/// <summary>
						/// JoinedText137 is the only variant built on Text136.
						/// </summary>
						public static string JoinedText137 = Text136 + StringTable.ReadString(47313);
						public static string Text138 = StringTable.ReadString(47350);
						public static string Text139 = StringTable.ReadString(47445);
						public static string Text140 = StringTable.ReadString(47583);
						public static string Text141 = StringTable.ReadString(47670);
						public static string Text142 = StringTable.ReadString(47775);
						public static string Text143 = StringTable.ReadString(47892);
						public static string Text144 = StringTable.ReadString(48264);
						public static string Text145 = StringTable.ReadString(50458);
						public static string Text146 = StringTable.ReadString(51102);
						public static string Text147 = StringTable.ReadString(51290);
						public static string Text148 = StringTable.ReadString(52092);
						public static string Text149 = StringTable.ReadString(52226);
						public static string Text150 = StringTable.ReadString(52394);
						public static string Text151 = StringTable.ReadString(52548);
						public static string Text152 = StringTable.ReadString(52748);
						public static string Text153 = StringTable.ReadString(52906);
						public static string Text154 = StringTable.ReadString(53192);
						public static string Text155 = StringTable.ReadString(53400);
						public static string Text156 = StringTable.ReadString(53560);
						public static string Text157 = StringTable.ReadString(53740);
						public static string Text158 = StringTable.ReadString(53886);
						public static string Text159 = StringTable.ReadString(54026);
						public static string Text160 = StringTable.ReadString(54093);
						public static string Text161 = StringTable.ReadString(54182);
						public static string Text162 = StringTable.ReadString(54295);
						public static string Text163 = StringTable.ReadString(54388);
						public static string Text164 = StringTable.ReadString(54491);
						public static string Text165 = StringTable.ReadString(54580);
						public static string Text166 = StringTable.ReadString(54675);
						public static string Text167 = StringTable.ReadString(54760);
						public static string Text168 = StringTable.ReadString(54849);
						/// <summary>
						/// These three fields repeat the Text131 suffix set with Text168 as the
						/// prefix, in the same order.
						/// </summary>
						public static string JoinedText169 = Text168 + StringTable.ReadString(46883);
						public static string JoinedText170 = Text168 + StringTable.ReadString(46962);
						public static string JoinedText171 = Text168 + StringTable.ReadString(47007);
						public static string Text172 = StringTable.ReadString(54938);
						public static string Text173 = StringTable.ReadString(55009);
						public static string Text174 = StringTable.ReadString(55171);
						public static string Text175 = StringTable.ReadString(55351);
						public static string Text176 = StringTable.ReadString(55583);
						/// <summary>
						/// JoinedText177 through JoinedText179 append the 20645 suffix to Text034,
						/// Text049 and Text070. All three bases are declared far above, so they are
						/// already set when these initializers run.
						/// </summary>
						public static string JoinedText177 = Text034 + StringTable.ReadString(20645);
						public static string JoinedText178 = Text049 + StringTable.ReadString(20645);
						public static string JoinedText179 = Text070 + StringTable.ReadString(20645);
						public static string Text180 = StringTable.ReadString(55743);
						public static string Text181 = StringTable.ReadString(56397);
						public static string Text182 = StringTable.ReadString(57501);
						public static string Text183 = StringTable.ReadString(57570);
						public static string Text184 = StringTable.ReadString(57718);
						public static string Text185 = StringTable.ReadString(57793);
						public static string Text186 = StringTable.ReadString(57860);
						public static string Text187 = StringTable.ReadString(57933);
						/// <summary>
						/// Text188 passes the same argument as Text079, 39372. Whether both hold an
						/// equal string depends only on what StringTable.ReadString returns for
						/// that argument. Both are separate non-readonly fields, so assigning one
						/// later leaves the other unchanged.
						/// </summary>
						public static string Text188 = StringTable.ReadString(39372);
						public static string Text189 = StringTable.ReadString(58201);
						public static string Text190 = StringTable.ReadString(58341);
						public static string Text191 = StringTable.ReadString(58452);
						public static string Text192 = StringTable.ReadString(58600);
						public static string Text193 = StringTable.ReadString(58717);
						/// <summary>
						/// JoinedText194 and JoinedText195 are the last variants built on Text080.
						/// They add the 20645 and 58849 suffixes.
						/// </summary>
						public static string JoinedText194 = Text080 + StringTable.ReadString(20645);
						public static string JoinedText195 = Text080 + StringTable.ReadString(58849);
						public static string Text196 = StringTable.ReadString(58896);
						public static string Text197 = StringTable.ReadString(59826);
						public static string Text198 = StringTable.ReadString(59956);
						public static string Text199 = StringTable.ReadString(60154);
						public static string Text200 = StringTable.ReadString(60235);
						public static string Text201 = StringTable.ReadString(60322);
						/// <summary>
						/// Text202 passes the same argument as Text130, 46689. As with Text188,
						/// each is its own field holding its own read result.
						/// </summary>
						public static string Text202 = StringTable.ReadString(46689);
						public static string Text203 = StringTable.ReadString(60762);
						/// <summary>
						/// JoinedText204 gives Text119 its 20645 variant. JoinedText205 on the next
						/// line gives Text100 the 60835 one.
						/// </summary>
						public static string JoinedText204 = Text119 + StringTable.ReadString(20645);
						public static string JoinedText205 = Text100 + StringTable.ReadString(60835);
						public static string Text206 = StringTable.ReadString(60866);
						public static string Text207 = StringTable.ReadString(61748);
						public static string Text208 = StringTable.ReadString(62870);
						public static string Text209 = StringTable.ReadString(63072);
						public static string Text210 = StringTable.ReadString(63145);
						public static string Text211 = StringTable.ReadString(63244);
						public static string Text212 = StringTable.ReadString(63355);
						public static string Text213 = StringTable.ReadString(63535);
						public static string Text214 = StringTable.ReadString(63679);
						public static string Text215 = StringTable.ReadString(63798);
						public static string Text216 = StringTable.ReadString(64006);
						public static string Text217 = StringTable.ReadString(64274);
						public static string Text218 = StringTable.ReadString(64496);
						public static string Text219 = StringTable.ReadString(64613);
						public static string Text220 = StringTable.ReadString(64817);
						public static string Text221 = StringTable.ReadString(65015);
						public static string Text222 = StringTable.ReadString(65155);
						public static string Text223 = StringTable.ReadString(65299);
						/// <summary>
						/// Text224 passes the same argument as Text172, 54938.
						/// </summary>
						public static string Text224 = StringTable.ReadString(54938);
						public static string Text225 = StringTable.ReadString(65418);
						public static string Text226 = StringTable.ReadString(65539);
						public static string Text227 = StringTable.ReadString(65648);
						public static string Text228 = StringTable.ReadString(65830);
						public static string Text229 = StringTable.ReadString(66020);
						public static string Text230 = StringTable.ReadString(66210);
						public static string Text231 = StringTable.ReadString(66734);
						public static string Text232 = StringTable.ReadString(67056);
						public static string Text233 = StringTable.ReadString(67107);
						public static string Text234 = StringTable.ReadString(67218);
						public static string Text235 = StringTable.ReadString(67293);
						public static string Text236 = StringTable.ReadString(67394);
						/// <summary>
						/// Every field here is public, static and not readonly. A later assignment
						/// to a prefix such as Text049 changes only that field. Joined fields were
						/// concatenated once during initialization and keep the text built from the
						/// earlier value.
						/// </summary>
						public static string Text237 = StringTable.ReadString(67544);
				}
    }
}
