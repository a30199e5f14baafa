/*
 * Packs word forms into one flags value: English forms use single low bits, while Russian forms
 * store a case number from 1 to 6 in the low four bits, plus the bit Unused5 for plural or
 * animate.
 */
namespace Privivio.Text
{
	/// <summary>
	/// Word form flags.
	/// </summary>
	/// <status experimental="true"/>
	[System.Flags]
	public enum WordForms
	{
		None = 0,
		Unused1 = 1 << 0,
		Unused2 = 1 << 1,
		Unused3 = 1 << 2,
		Unused4 = 1 << 3,
		Unused5 = 1 << 4,
		Unused6 = 1 << 5,
		Unused7 = 1 << 6,
		Unused8 = 1 << 7,

		EN_Default = EN_Singular,
		EN_Singular = Unused1,
		EN_Plural = Unused2,

		RU_Default = RU_SubjectiveCase,
		/// <summary>
		/// Cases are numbers, not flags: RU_DativeCase is 3, equal to Unused1 | Unused2, so read a
		/// case with (value &amp; RU_Case_Mask) == case.
		/// </summary>
		RU_Case_Mask = 0xF,
		RU_SubjectiveCase = 1,
		RU_GenitiveCase = 2,
		RU_DativeCase = 3,
		RU_AccusativeCase = 4,
		RU_InstrumentalCase = 5,
		RU_PrepositionalCase = 6,

		RU_Singular_SubjectiveCase = RU_SubjectiveCase,
		RU_Singular_GenitiveCase = RU_GenitiveCase,
		RU_Singular_DativeCase = RU_DativeCase,
		RU_Singular_AccusativeCase = RU_AccusativeCase,
		RU_Singular_InstrumentalCase = RU_InstrumentalCase,
		RU_Singular_PrepositionalCase = RU_PrepositionalCase,
		/// <summary>
		/// Unused5 is 16, above the mask, so RU_Plural_DativeCase is 19, and 19 &amp; 0xF gives
		/// back 3.
		/// </summary>
		RU_Plural_SubjectiveCase = Unused5 | RU_SubjectiveCase,
		RU_Plural_GenitiveCase = Unused5 | RU_GenitiveCase,
		RU_Plural_DativeCase = Unused5 | RU_DativeCase,
		RU_Plural_AccusativeCase = Unused5 | RU_AccusativeCase,
		RU_Plural_InstrumentalCase = Unused5 | RU_InstrumentalCase,
		RU_Plural_PrepositionalCase = Unused5 | RU_PrepositionalCase,

		RU_Inanimate_SubjectiveCase = RU_SubjectiveCase,
		RU_Inanimate_GenitiveCase = RU_GenitiveCase,
		RU_Inanimate_DativeCase = RU_DativeCase,
		RU_Inanimate_AccusativeCase = RU_AccusativeCase,
		RU_Inanimate_InstrumentalCase = RU_InstrumentalCase,
		RU_Inanimate_PrepositionalCase = RU_PrepositionalCase,
		/// <summary>
		/// These equal the plural values of the same case, since both use Unused5.
		/// </summary>
		RU_Animate_SubjectiveCase = Unused5 | RU_SubjectiveCase,
		RU_Animate_GenitiveCase = Unused5 | RU_GenitiveCase,
		RU_Animate_DativeCase = Unused5 | RU_DativeCase,
		RU_Animate_AccusativeCase = Unused5 | RU_AccusativeCase,
		RU_Animate_InstrumentalCase = Unused5 | RU_InstrumentalCase,
		RU_Animate_PrepositionalCase = Unused5 | RU_PrepositionalCase,
	}
}
