/*
 * Enumerates thirty-six data-type choices, from Unknown through Guid, each tagged with a parameter
 * key. No member sets an explicit value, so they number 0 to 35 in declaration order, and
 * inserting, removing or reordering a member renumbers every member after it.
 */
using AutoMate.Resources.Plugins.Database;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Actions
{
	public enum DataType
	{
		/// <summary>
		/// Unknown is value 0, so it is what a DataType field holds when nothing has been assigned
		/// to it.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "unknown")]
		Unknown,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "string")]
		String,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "smallint")]
		Smallint,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "integer")]
		Integer,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "word")]
		Word,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "boolean")]
		Boolean,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "float")]
		Float,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "currency")]
		Currency,
		/// <summary>
		/// Parameter keys do not follow one casing rule: BCD and ADT are uppercase while varBytes
		/// and fmtMemo are lower camel case. A key's spelling therefore cannot be derived from its
		/// member name and must be read from the attribute.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "BCD")]
		BCD,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "date")]
		Date,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "time")]
		Time,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "datetime")]
		DateTime,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "bytes")]
		Bytes,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "varBytes")]
		VarBytes,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "autoInc")]
		AutoInc,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "blob")]
		Blob,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "meno")]
		Meno,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "graphic")]
		Graphic,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "fmtMemo")]
		FmtMemo,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "paradoxOle")]
		ParadoxOle,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "dBaseOle")]
		DBaseOle,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "typeBinary")]
		TypeBinary,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "cursor")]
		Cursor,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "fixedChar")]
		FixedChar,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "wideString")]
		WideString,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "largeint")]
		Largeint,
		/// <summary>
		/// ADT is value 26, counting up from Unknown at 0.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "ADT")]
		ADT,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "array")]
		Array,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "reference")]
		Reference,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "dataset")]
		Dataset,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "oraBlob")]
		OraBlob,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "oraClob")]
		OraClob,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "variant")]
		Variant,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "interface")]
		Interface,
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "iDispatch")]
		IDispatch,
		/// <summary>
		/// Guid is the last member, at value 35; a new member added after it takes 36 without
		/// disturbing existing values.
		/// </summary>
		[EnumMarkup(ResourceClass = typeof (R), Parameter = "guid")]
		Guid
		
	}
}
