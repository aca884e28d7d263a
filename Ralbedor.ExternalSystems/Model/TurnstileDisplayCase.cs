/*
 * Holds display case keys as string constants, numbered case01 to case33 with letter or xxx
 * suffixes, plus the keys unknown, redlight, idle and greenlight. Because they are const, each
 * value is copied into compiled callers, so code in other assemblies must be recompiled to see a
 * change. TurnstileResult uses Error as its starting CaseKind.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public static class TurnstileDisplayCase
    { 
		public const string Case1 = "case01";
		
		public const string Case2 = "case02";

		public const string Case3 = "case03";
		
		public const string Case4A = "case04a";
		
		public const string Case4B = "case04b";
		
		public const string Case4C = "case04c";
		
		public const string Case4D = "case04d";
		
		public const string Case5 = "case05";

		public const string Case6 = "case06";
		
		public const string Case7 = "case07";
		
		/// <summary>
		/// Names ending in X map to values ending in the literal text xxx.
		/// </summary>
		public const string Case8X = "case08xxx";
		
		public const string Case9 = "case09";
		
		public const string Case10X = "case10xxx";
		
		public const string Case11X = "case11xxx";
		
		public const string Case12 = "case12";

		public const string Case13 = "case13";
		
		public const string Case14X = "case14xxx";
		
		public const string Case15X = "case15xxx";
		
		public const string Case16X = "case16xxx";
		
		public const string Case17X = "case17xxx";
		
		public const string Case18 = "case18";

		public const string Case19 = "case19";
		
		public const string Case20 = "case20";
		
		public const string Case21 = "case21";
		
		public const string Case22 = "case22";

		public const string Case23 = "case23";
		
		public const string Case24 = "case24";
		
		public const string Case25A = "case25a";
		
		public const string Case25B = "case25b";
		
		public const string Case25C = "case25c";
		
		public const string Case25D = "case25d";

		/// <summary>
		/// Case 25 has variants a, b, c, d and f, with no e.
		/// </summary>
		public const string Case25F = "case25f";

		public const string Case26 = "case26";

		public const string Case27 = "case27";

		public const string Case28 = "case28";

		public const string Case29 = "case29";
		
		public const string Case30 = "case30";

		public const string Case31 = "case31";

		public const string Case32 = "case32";

		public const string Case33 = "case33";

		/// <summary>
		/// Its value is unknown, distinct from Error's redlight.
		/// </summary>
		public const string UnknownCase = "unknown";

		/// <summary>
		/// Default for every new TurnstileResult until its CaseKind is assigned.
		/// </summary>
		public const string Error = "redlight";

		public const string Idle = "idle";

		public const string OldNotError = "greenlight";
	}
}
